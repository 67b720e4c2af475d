/*
 * Builds one page with HtmlGenerator, covering nested chapters, formatted text, a table, lists, a
 * link, two pictures and a raw stream. It then checks the HTML text written to disk and that a
 * picture's image file lands in the settings' image folder. The image folder comes from a settings
 * singleton, so the test redirects XDG_DATA_HOME while reading that folder. Everything is written
 * under one temporary folder that is deleted at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Veldetor.Core.Html;
using Xunit;

namespace Veldetor.Core.Tests.Utilities
{
    public class HtmlGeneratorTests
    {
        [Fact]
        public void HtmlGenerator_WritesPageWithStylesheetChaptersTablesListsLinksAndPicture()
        {
            string temp = Path.Combine(Path.GetTempPath(), "VeldetorHtml" + Guid.NewGuid().ToString("N"));
            // The settings take their output folder from LocalApplicationData once; point it at a
            // temporary folder for that moment.
            string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", temp);
            string imageFolder = HtmlGeneratorSettings.Instance.ImageFolderLocal;
            // Setting the saved value back restores the variable; a null value removes it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
            string file = Path.Combine(temp, "page.html");
            try
            {
                // The bitmap stays alive until the generator has closed.
                using (var bmp = new Bitmap(4, 4))
                {
                    // The title is escaped, as the check on the <title> line shows.
                    HtmlGenerator html = new HtmlGenerator(file, "Report <1>");
                    html.StartChapter("Intro");
                    // Because Intro is still open, Details becomes an h2; the two CloseTag calls
                    // close both chapters.
                    html.StartChapter("Details");
                    // This becomes "a&nbsp;b<br />" followed by a newline and "c".
                    html.Formatted("a  b\nc");
                    html.CloseTag();
                    html.CloseTag();
                    // Header cells become <th>. Body cells are escaped and written as <td
                    // valign="top">.
                    html.Table("100%", 1, new[] { "Name", "Value" }, new[] { new[] { "x & y", "1" } });
                    html.BulletList("one", "two");
                    html.NumberedList("first");
                    // The '&' in the URL is escaped inside href.
                    html.Link("http://localhost/doc?a=1&b=2", "Docs");
                    // The call returns the relative src "images/<name>.png" and saves the bitmap
                    // into the image folder. With a link URL, the img is wrapped in an anchor and
                    // gets border="0". The align value is written by its enum name.
                    Assert.Equal("images/chart.png", html.Picture(bmp, PictureAlign.Left, "chart", "A chart", "http://localhost/big"));
                    // With Default alignment and no alt text or link, the result is a bare img
                    // tag.
                    html.Picture(bmp, PictureAlign.Default, "plain");
                    // a character whose bytes span two of the 8192-byte chunks
                    html.WriteRaw(new MemoryStream(Encoding.UTF8.GetBytes(new string('a', 8191) + "\u00e9!")));
                    // Close writes "</body></html>" and a newline; the file is read only after
                    // this.
                    html.Close();
                }

                string page = File.ReadAllText(file);
                Assert.StartsWith("<!DOCTYPE html>", page);
                Assert.Contains("<title>Report &lt;1&gt;</title>", page);
                Assert.Contains("<style>", page);
                Assert.Contains("body {", page);
                Assert.Contains("<h1>Intro</h1><p>", page);
                Assert.Contains("<h2>Details</h2><p>a&nbsp;b<br />\nc</p>", page);
                Assert.Contains("<table width=\"100%\" border=\"1\">", page);
                Assert.Contains("<th>Name</th>", page);
                Assert.Contains("<td valign=\"top\">x &amp; y</td>", page);
                Assert.Contains("<ul><li>one</li><li>two</li></ul>", page);
                Assert.Contains("<ol><li>first</li></ol>", page);
                Assert.Contains("<a href=\"http://localhost/doc?a=1&amp;b=2\">Docs</a>", page);
                Assert.Contains("<a href=\"http://localhost/big\"><img src=\"images/chart.png\" alt=\"A chart\" align=\"Left\" border=\"0\" /></a>", page);
                Assert.Contains("<img src=\"images/plain.png\" />", page);
                // An intact é shows that the two-byte character split across chunks was decoded
                // correctly.
                Assert.Contains("a\u00e9!", page);
                Assert.EndsWith("</body></html>" + Environment.NewLine, page);
                Assert.True(File.Exists(Path.Combine(imageFolder, "chart.png")));
            }
            finally
            {
                // The recursive delete removes the page and the image folder inside temp.
                Directory.Delete(temp, true);
            }
        }
    }
}
