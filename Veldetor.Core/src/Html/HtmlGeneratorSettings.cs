/*
 * Holds one shared set of fixed output settings: the output folder under the user's local
 * application data, a relative image folder name, and the HTML text written before and after a
 * document. The instance is created lazily on first access with double-checked locking, so all
 * callers get the same object. The values are set once in the private constructor and are
 * read-only afterwards.
 */
using System;
using System.IO;

namespace Veldetor.Core.Html
{
    public class HtmlGeneratorSettings
    {
        private static HtmlGeneratorSettings _instance;

        private string _outputFolder;
        private string _imageFolder;
        private string _htmlHead;
        private string _htmlTail;
        
        private HtmlGeneratorSettings()
        {
            // Output goes under the per-user local application data folder, in Veldetor\HtmlDoc,
            // so each Windows user gets a separate folder.
            string outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            outputFolder = Path.Combine(outputFolder, "Veldetor");
            outputFolder = Path.Combine(outputFolder,"HtmlDoc");
            _outputFolder = outputFolder;

            _imageFolder = "images";
            _htmlHead = "<!DOCTYPE html>\r\n<html>\r\n";
            _htmlTail = "</html>";
        }

        public static HtmlGeneratorSettings Instance
        {
            get
            {
                // The first check avoids the lock once the instance exists, and the second check
                // inside the lock stops two threads that both saw null from building two
                // instances.
                if (_instance == null)
                {
                    lock (typeof(HtmlGeneratorSettings))
                    {
                        if (_instance == null)
                        {
                            _instance = new HtmlGeneratorSettings();
                        }
                    }
                }

                return _instance;
            }
        }

        public string OutputFolder
        {
            get
            {
                return _outputFolder;
            }
        }

        /// <summary>
        /// Relative name, e.g. "images", meant to be joined to OutputFolder.
        /// </summary>
        public string ImageFolder
        {
            get
            {
                return _imageFolder;
            }
        }

        /// <summary>
        /// Absolute image folder, e.g. &lt;LocalApplicationData&gt;\Veldetor\HtmlDoc\images;
        /// ImageFolder stays relative for use in links.
        /// </summary>
        public string ImageFolderLocal
        {
            get
            {
                return Path.Combine(OutputFolder, _imageFolder);
            }
        }

        public string HtmlHead
        {
            get
            {
                return _htmlHead;
            }
        }

        public string HtmlTail
        {
            get
            {
                return _htmlTail;
            }
        }
    }
}
