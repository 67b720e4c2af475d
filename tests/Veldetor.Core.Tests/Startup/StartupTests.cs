/*
 * Runs Startup.Run end to end as a host would, each test with its own temp folder and a config
 * whose entries name the nested host classes by assembly-qualified type name. Because Startup
 * creates those classes itself, they report through static state: Calls records which starters ran
 * and in what order, and HostForm.Opened lets a test act once the main form shows and then close
 * it, which ends Run. Message boxes and the console are handled by WinForms timers ticking inside
 * the loops Run pumps, and Run resets Startup's and Config's static fields by reflection before
 * each start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Veldetor.Core.Bootstrap;
using Veldetor.Core.Diagnostics;
using Xunit;
using CoreStartup = Veldetor.Core.Bootstrap.Startup;

namespace Veldetor.Core.Tests.Startup
{
    /// <summary>
    /// Startup.Run as a host's Main calls it, with a config file of the veldetor sections; each test
    /// starts from a fresh process state (Startup's flags and Config.Instance).
    /// </summary>
    [Collection("Config")]
    public class StartupTests : IDisposable
    {
        #region The host's classes

        /// <summary>
        /// Static because Startup creates the starters from type names; the constructor clears it
        /// for each test.
        /// </summary>
        static readonly List<string> Calls = new List<string>();

        public class Database : IStartup
        {
            public void Startup(IBootstrapper boot) { Calls.Add("database"); }
        }

        public class FailingDatabase : IStartup
        {
            public void Startup(IBootstrapper boot) { throw new IOException("No database"); }
        }

        public class BootA : IStartup
        {
            public void Startup(IBootstrapper boot) { Calls.Add("A"); }
        }

        public class BootB : IStartup
        {
            public void Startup(IBootstrapper boot) { Calls.Add("B"); }
        }

        public class HostForm : Form
        {
            /// <summary>
            /// Must be set before the form shows; the constructor's default closes the form at once
            /// so Run can return.
            /// </summary>
            public static Action<Form> Opened;

            protected override void OnShown(EventArgs e)
            {
                base.OnShown(e);
                Opened(this);
            }
        }

        class Bootstrap : IBootstrapper
        {
            public readonly List<string> Messages = new List<string>();
            public void KillSplashForm() { }
            public void GiveUserFeedBack(string message) { Messages.Add(message); }
            public void Abort(string title, string msgShort, string msgDetail) { }
        }

        #endregion

        /// <summary>
        /// The plus sign joins a nested type to its enclosing class in CLR type names; {0} takes
        /// the nested class name.
        /// </summary>
        const string HOST = "Veldetor.Core.Tests.Startup.StartupTests+{0},Veldetor.Core.Tests";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "VeldetorStartup" + Guid.NewGuid().ToString("N"));
        readonly string _configFile;
        int _closing;

        public StartupTests()
        {
            Directory.CreateDirectory(_dir);
            _configFile = Path.Combine(_dir, "host.config");
            Calls.Clear();
            HostForm.Opened = f => f.Close();
            // A static event: Dispose unsubscribes, or earlier test instances would stay attached
            // to it.
            TelraraApp.Events.SystemClosing += OnSystemClosing;
        }

        public void Dispose()
        {
            TelraraApp.Events.SystemClosing -= OnSystemClosing;
            // Reloads Config from this test process's own config file, then drops the file
            // override, so later tests see the normal config.
            Config.Initialize(new[] { "/config:" + AppDomain.CurrentDomain.SetupInformation.ConfigurationFile });
            Config.UseConfigFile(null);
            Directory.Delete(_dir, true);
        }

        void OnSystemClosing(object sender, TelraraEventArgs e)
        {
            _closing++;
        }

        [Fact]
        public void Start_ReadsConfigWritesLogRunsStartersInOrderOpensMainForm_ClosingStopsIt()
        {
            string logFile = Path.Combine(_dir, "run-%PID%-%USER%-%DATE%%TRY%.log");
            WriteConfig("Database", logFile, "false", "Forms");
            // Expands the placeholders as the logger is expected to: process id, user name and
            // today's date as yyyy-MM-dd, leaving %TRY% for the tries.
            string name = logFile.Replace("%PID%", Process.GetCurrentProcess().Id.ToString())
                .Replace("%USER%", Environment.UserName).Replace("%DATE%", DateTime.Today.ToString("yyyy-MM-dd"));
            // the first name is locked, so the log goes to the %TRY% name 1, which is trimmed to its last KB
            File.WriteAllLines(name.Replace("%TRY%", "1"), Enumerable.Range(0, 100).Select(i => "old line " + i.ToString("0000")));
            string logAtOpen = null;
            string[] callsAtOpen = null;
            // Captured while the form is open, since Logger.LogFilename is empty once Run returns.
            HostForm.Opened = f => { logAtOpen = Logger.LogFilename; callsAtOpen = Calls.ToArray(); f.Close(); };
            Bootstrap boot = new Bootstrap();

            // FileShare.None keeps the plain name locked for the whole run, so the logger has to
            // move on to try 1.
            using (new FileStream(name.Replace("%TRY%", ""), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                Run(boot, "/config:" + _configFile, "/readonly", "/password:adm");

            Assert.Equal(name.Replace("%TRY%", "1"), logAtOpen);
            // The database starter runs before the boot classes, which run in key order a, b, c;
            // the entry that can't load is skipped and B still runs.
            Assert.Equal(new[] { "database", "A", "B" }, callsAtOpen);
            Assert.Contains("Starting modules (2 of 3)...", boot.Messages);
            Assert.True(Config.Instance.ReadOnly);
            Assert.Equal(1, _closing);
            Assert.Equal("", Logger.LogFilename);
            string log = File.ReadAllText(logAtOpen);
            Assert.DoesNotContain("old line 0000", log);
            Assert.StartsWith("old line ", log);
            Assert.Contains("old line 0099", log);
            // Switch names are logged upper-cased while the config path keeps its case, as
            // Contains compares case-sensitively.
            foreach (string line in new[] { "INFO: /READONLY", "INFO: /CONFIG:" + _configFile, "Cannot load bootclass: Missing.Boot,Missing",
                "All systems up & running.", "Stopping" })
                Assert.Contains(line, log);
            Assert.DoesNotContain("Stopped", log);
        }

        /// <summary>
        /// A failing database starter shows its error in a message box, and the Windows provider
        /// refuses the login with the AccessDenied text.
        /// </summary>
        [Theory]
        [InlineData("FailingDatabase", "Forms", "Error starting database connection.")]
        [InlineData("Database", "Windows", null)]
        public void Start_StopsOnAFailingDatabaseStarterOrARefusedLogin(string database, string provider, string message)
        {
            WriteConfig(database, Path.Combine(_dir, "run.log"), "false", provider);
            // Read from Startup's resources at run time, so the expected text follows the current
            // UI culture.
            message = message ?? new ResourceManager(typeof(CoreStartup)).GetString("AccessDenied");
            bool opened = false;
            HostForm.Opened = f => { opened = true; f.Close(); };
            string shown = null;
            // Set before Run: the timer ticks inside the message box's modal loop, reads the text
            // from the box's private field and closes the box so Run can go on and stop.
            When(() => MessageBox() != null, () =>
            {
                Form box = MessageBox();
                // The null checks cover When firing at its deadline with no box shown; shown then
                // stays null and the assertion below fails.
                shown = (string)box?.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box?.Close();
            });

            Run(new Bootstrap(), "/config:" + _configFile);

            Assert.StartsWith(message, shown);
            Assert.False(opened);
            Assert.DoesNotContain("A", Calls);
            Assert.Equal(1, _closing);
            Assert.Contains(provider == "Windows" ? "Access Denied: Security check did not pass." : "ERROR: Error starting database connection.",
                File.ReadAllText(Path.Combine(_dir, "run.log")));
        }

        [Fact]
        public void Start_StopsWhenTheCommandLineCannotBeRead()
        {
            WriteConfig("Database", Path.Combine(_dir, "run.log"), "false", "Forms");
            // a start that goes on would stop at a message box: close it
            Timer closer = new Timer { Interval = 50 };
            closer.Tick += delegate { MessageBox()?.Close(); };
            closer.Start();

            // The null entry is the command line that can't be read; the run stops before logging
            // starts, as no log file appears.
            Run(new Bootstrap(), "/config:" + _configFile, null);
            // Disposed once Run returns, so it doesn't keep ticking into later tests.
            closer.Dispose();

            Assert.Empty(Calls);
            Assert.Equal(1, _closing);
            Assert.False(File.Exists(Path.Combine(_dir, "run.log")));
        }

        [Fact]
        public void Console_ShownWhenConfigured_FilledFromTheLog_PopsUpOnError()
        {
            WriteConfig("Database", Path.Combine(_dir, "run.log"), "true", "Forms");
            Form console = null;
            bool hiddenWhenFilled = false;
            string text = null;
            // Starts as Minimized, so the final assertion holds only if the callback recorded
            // Normal.
            FormWindowState state = FormWindowState.Minimized;
            HostForm.Opened = main =>
            {
                console = Application.OpenForms.Cast<Form>().Single(f => f.GetType().FullName == "Veldetor.Core.Diagnostics.Console");
                // Waits until the console's first control holds the start's last log line, then
                // checks that it was filled while hidden.
                When(() => console.Controls[0].Text.Contains("All systems up & running."), () =>
                {
                    hiddenWhenFilled = !console.Visible;
                    // Logged with the ERROR category, which the console text shows as an ERROR:
                    // prefix and which makes the console pop up.
                    Trace.WriteLine("Disk full", "ERROR");
                    // the console pops up inside its own DoEvents, which would swallow the main
                    // form's quit message under Mono: close it half a second later
                    When(() => console.Visible, () => When(() => true, () =>
                    {
                        // The inner When has an always-true condition, so it fires on its first
                        // tick, 500 ms later, giving the half-second wait.
                        text = console.Controls[0].Text;
                        state = console.WindowState;
                        main.Close();
                    }, 500));
                });
            };

            Run(new Bootstrap(), "/config:" + _configFile, "/password:adm");

            Assert.True(hiddenWhenFilled);
            Assert.Contains("ERROR: Disk full", text);
            Assert.Equal(FormWindowState.Normal, state);
            Assert.True(console.IsDisposed);
        }

        #region Helpers

        /// <summary>
        /// Startup.Run in a fresh process state: Startup's flags cleared and no Config.Instance, so the
        /// start reads the config of /config: itself.
        /// </summary>
        static void Run(IBootstrapper boot, params string[] args)
        {
            // GetField returns null for a name Startup lacks and SetValue then throws, so these
            // names must match its static fields.
            foreach (string field in new[] { "_closed", "_databaseStarted", "_initializedBootClasses", "_form" })
            {
                FieldInfo fi = typeof(CoreStartup).GetField(field, BindingFlags.NonPublic | BindingFlags.Static);
                fi.SetValue(null, fi.FieldType == typeof(bool) ? (object)false : null);
            }
            typeof(Config).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            CoreStartup.Run(boot, args);
        }

        /// <summary>
        /// Runs then once condition holds (or after 20 seconds), from the message loop of this thread,
        /// looking every interval ms.
        /// </summary>
        static void When(Func<bool> condition, Action then, int interval = 50)
        {
            // After the deadline, then runs even if the condition never held, so a test fails on
            // its assertions instead of hanging.
            DateTime deadline = DateTime.Now.AddSeconds(20);
            Timer timer = new Timer { Interval = interval };
            timer.Tick += delegate
            {
                if (!condition() && DateTime.Now < deadline)
                    return;
                // Stopped before then runs, so nested When calls or modal dialogs inside then
                // don't re-enter this handler.
                timer.Dispose();
                then();
            };
            timer.Start();
        }

        /// <summary>
        /// The open message box; Mono's MessageBoxForm keeps its text in msgbox_text.
        /// </summary>
        static Form MessageBox()
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
        }

        /// <summary>
        /// Values are inserted as they are; startup keys a, b and c list BootA, a class that can't
        /// be loaded and BootB, maxLogFileSize 1 caps the log at 1 KB, and the security section
        /// names no persist type.
        /// </summary>
        void WriteConfig(string database, string logFile, string showConsole, string provider)
        {
            File.WriteAllText(_configFile, @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""veldetor"">
      <section name=""database"" type=""System.Configuration.SingleTagSectionHandler"" />
      <section name=""mainform"" type=""System.Configuration.SingleTagSectionHandler"" />
      <section name=""startup"" type=""System.Configuration.NameValueSectionHandler"" />
      <section name=""diagnostics"" type=""System.Configuration.SingleTagSectionHandler"" />
      <section name=""security"" type=""System.Configuration.SingleTagSectionHandler"" />
    </sectionGroup>
  </configSections>
  <veldetor>
    <database startup=""" + string.Format(HOST, database) + @""" />
    <mainform type=""" + string.Format(HOST, "HostForm") + @""" interactive=""true"" />
    <startup>
      <add key=""a"" value=""" + string.Format(HOST, "BootA") + @""" />
      <add key=""b"" value=""Missing.Boot,Missing"" />
      <add key=""c"" value=""" + string.Format(HOST, "BootB") + @""" />
    </startup>
    <diagnostics use=""true"" logFile=""" + logFile + @""" maxLogFileSize=""1"" showConsole=""" + showConsole + @""" />
    <security provider=""" + provider + @""" adminPassword=""adm"" />
  </veldetor>
</configuration>");
        }

        #endregion
    }
}
