using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Reflection;

namespace Veldetor.Core.Diagnostics
{
    /// <summary>
    /// Applications standard logfile mechanism.
    /// </summary>
    public class Logger : TraceListener
    {
        /// <summary>
        /// Buffer size in bytes for the log StreamWriter, so entries reach disk only on Flush, on a
        /// full buffer, or on close.
        /// </summary>
        const int BUFFER_SIZE = 8192;
        static Console _console;
        static Logger _logger;


        // --- Implementaion
        String _logFileName;
        StreamWriter _logFile;

        /// <summary>
        /// Ctr.
        /// </summary>
        Logger()
        {
            // Counts the name attempts. Zero leaves %TRY% empty, later attempts put 1, 2 and so on
            // in its place.
            int Try = 0;
            bool done = true;
            bool canTryAgain;
            do
            {
                // A retry is only possible when the name holds %TRY%. Without it a failure is
                // rethrown.
                canTryAgain = false;
                try
                {
                    // Rebuilt from the configured pattern on every attempt, so each retry puts a
                    // new value in for %TRY%.
                    _logFileName = Config.Instance.LogFile;
                    // Replace %PID% with current Process Id
                    if (_logFileName.IndexOf("%PID%") >= 0)
                        _logFileName = _logFileName.Replace("%PID%", Process.GetCurrentProcess().Id.ToString());

                    // Replace %USER% with current user name
                    if (_logFileName.IndexOf("%USER%") >= 0)
                        _logFileName = _logFileName.Replace("%USER%", Environment.UserName);

                    // Replace %DATE% with current date
                    if (_logFileName.IndexOf("%DATE%") >= 0)
                        _logFileName = _logFileName.Replace("%DATE%", DateTime.Today.ToString("s")).Replace("T00:00:00", "");

                    // HACK: If the file is locked, we extend the name of the logfile.
                    // The name might not be as nice as we like it to be.
                    if (_logFileName.IndexOf("%TRY%") >= 0)
                    {
                        // From here on a failure may be retried, because a changed %TRY% value
                        // gives a different file name.
                        canTryAgain = true;
                        _logFileName = _logFileName.Replace("%TRY%", Try == 0 ? String.Empty : Try.ToString());
                    }

                    // Replace any environment variables
                    _logFileName = Environment.ExpandEnvironmentVariables(_logFileName);

                    // Is there a filename?
                    if (_logFileName != "")
                    {
                        // Always expect that the name path may be relative
                        string path = Path.GetDirectoryName(_logFileName);
                        // A bare file name or a relative directory is placed under the folder of
                        // the executing assembly, not the working directory.
                        if (path.Length == 0 || !Path.IsPathRooted(path))
                        {
                            path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), path);
                            _logFileName = Path.Combine(path, Path.GetFileName(_logFileName));
                        }

                        // Create directory if necessary
                        if (!Directory.Exists(path))
                            Directory.CreateDirectory(path);

                        // If the logfile is to too big, saves the last entries
                        FileInfo fLogFile = new FileInfo(_logFileName);
                        // The setting is in kilobytes, so 100 becomes 102400 bytes. Zero or a
                        // negative value is left as it is, which makes any existing file longer
                        // than it count as too big.
                        int maxSize = Config.Instance.MaxLogFileSize;
                        if (maxSize > 0)
                            maxSize = maxSize * 1024;

                        // Keeps only about the last maxSize bytes. For a 150 KB file with a 100 KB
                        // limit, reading starts 50 KB in.
                        if (fLogFile.Exists && fLogFile.Length > maxSize)
                        {
                            // The tail is copied to a side file first, and the original is
                            // replaced only after the copy has finished.
                            string tmpFileName = _logFileName + ".temp";
                            using (StreamReader sr = fLogFile.OpenText())
                            {
                                using (StreamWriter sw = File.CreateText(tmpFileName))
                                {
                                    // Find the place we want to start from
                                    sr.BaseStream.Position = fLogFile.Length - maxSize;
                                    // Skip what might be a partly entry
                                    sr.ReadLine();

                                    // Copy all other lines
                                    while (sr.Peek() != -1)
                                        sw.WriteLine(sr.ReadLine());
                                }
                            }
                            File.Delete(_logFileName);
                            File.Move(tmpFileName, _logFileName);
                        }

                        // Finaly open the logfile
                        OpenLogFile();
                    }

                    // Stops the do/while loop. Only the catch path sets done to false and goes
                    // round again.
                    done = true;
                }
                catch (Exception ex)
                {
                    // This goes to any listeners already registered. The new logger has not been
                    // added to Trace.Listeners yet.
                    Trace.WriteLine(ex.ToString());

                    // If we can try again with a new filename and we have not made 
                    // and insane numbers of tries, we do it!
                    if (canTryAgain && Try < 32)
                    {
                        // At most 33 attempts, Try 0 through 32, before the exception is rethrown.
                        done = false;
                        ++Try;
                    }
                    else
                        throw;
                }
            }
            while (done == false);
        }


        void OpenLogFile()
        {
            // Appends rather than overwrites. The encoding writes no BOM and throws on invalid
            // characters.
            _logFile = new StreamWriter(_logFileName, true, new UTF8Encoding(false, true), BUFFER_SIZE);
        }


        /// <summary>
        /// Dtr.
        /// </summary>
        ~Logger()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Every Write becomes its own timestamped line, so partial writes are never joined into
        /// one entry.
        /// </summary>
        public override void Write(string Message)
        {
            WriteLine(Message);
        }

        public override void WriteLine(string Message)
        {
            // Each target is checked for null on its own, so the console keeps getting messages
            // even when there is no log file.
            if (_logFile != null)
            {
                DateTime now = DateTime.Now;
                _logFile.WriteLine("{0:F}: {1}", now, Message);
            }
            if (_console != null)
                _console.AddMsg(String.Format("{0}: {1}", DateTime.Now.ToLongTimeString(), Message));
        }

        public new void Dispose()
        {
            this.Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            // The finalizer passes false, so the stream is closed only through an explicit Dispose
            // or Stop.
            base.Dispose(disposing);

            // Close the logfile file stream, so we release our lock.
            if (disposing && _logFile != null)
            {
                _logFile.Close();
                _logFile = null;
            }
        }

        //--
        
        public override void Flush()
        {
            if (_logFile != null)
                _logFile.Flush();
        }

        /// <summary>
        /// Returns false only on an exception. When diagnostics are off, nothing is set up and the
        /// result is still true.
        /// </summary>
        public static bool Startup()
        {
            try
            {
                // Start logging
                if (Config.Instance.UseDiagnostics) // - Not sure, if we want this.
                {
                    // The logger can throw here, for example on a locked file once the retries run
                    // out. That exception reaches the catch, which reports failure.
                    _logger = new Logger();
                    if (Config.Instance.ShowConsole)
                    {
                        ShowConsole();
                    }
                    // The console is created before the listener is added, so the startup banner
                    // shows in it as well.
                    Trace.Listeners.Add(_logger);

                    Trace.WriteLine(new String('-', 40));
                    Trace.WriteLine("Logging started");

                    Trace.WriteLine(String.Format(
                     "Process: {0}, User: {1}/{2} ({6}), OS: {3}/{4}, Platform: {5}",
                        Process.GetCurrentProcess().Id,
                        Environment.UserDomainName,
                        Environment.UserName,
                        Environment.OSVersion.Platform.ToString(),
                        Environment.OSVersion.Version,
                        Environment.Version,
                        System.Security.Principal.WindowsIdentity.GetCurrent().Name)); // NT, XP, 2003

                    // This is null when the entry point is unmanaged (an add-in, a test host):
                    // then there is no program to name.
                    Assembly a = Assembly.GetEntryAssembly();
                    if (a != null)
                        Trace.WriteLine(String.Format("{0}, Filepath: {1}", a.FullName, a.Location));
                }

            }
            catch (Exception ex)
            {
                if (TelraraApp.Config.Interactive)
                {
                    System.Windows.Forms.MessageBox.Show("Fatal error: While starting logging operations:\r\n" + ex.ToString(),
                        "Veldetor: Fatal error while starting", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Safe to call more than once, because both the console and the logger are nulled after
        /// release.
        /// </summary>
        public static void Stop()
        {
            // Hide console before dispose of logfile. The console might use the logfile.
            HideConsole();

            if (_logger != null)
            {
                Trace.Listeners.Remove(_logger);
                _logger.Dispose();
                _logger = null;
            }
        }

        public static void ShowConsole()
        {
            if (_console == null)
            {
                _console = new Console();
            }
            else
            {
                // An existing console is only restored when it is minimized. Otherwise it is left
                // as it is.
                if (_console.WindowState == System.Windows.Forms.FormWindowState.Minimized)
                {
                    _console.Awake();
                    _console.Activate();
                }
            }
        }

        public static void HideConsole()
        {
            // Hide the console form
            if (_console != null)
            {
                _console.Close();
                _console.Dispose();
                _console = null;
            }
        }

        /// <summary>
        /// The current logfilename.
        /// </summary>
        public static string LogFilename
        {
            get
            {
                // Empty when logging is off or has already stopped.
                if (_logger == null)
                    return String.Empty;

                return _logger._logFileName;
            }
        }


    }
}
