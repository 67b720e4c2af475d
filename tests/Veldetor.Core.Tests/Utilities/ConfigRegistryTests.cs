/*
 * Tests that Config reads the veldetor section group, the /readonly flag and appSettings from a
 * config file named on the command line. They also test that the registry wrapper takes its root
 * from that file's appSettings and stores typed values under LocalMachine. The constructor writes
 * a temporary config file that embeds a registry root unique to this run. Dispose re-initializes
 * Config from the test host's own file, clears the config-file override and deletes the temporary
 * file, so later tests start from the host's configuration.
 */
using System;
using System.IO;
using Veldetor.Core;
using Xunit;

namespace Veldetor.Core.Tests.Utilities
{
    /// <summary>
    /// xUnit runs tests that share a collection name one at a time; both tests change process-wide
    /// Config state through static calls.
    /// </summary>
    [Collection("Config")]
    public class ConfigRegistryTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each run its own registry subtree. The trailing backslash lets "SmtpMail"
        /// be appended directly to form a subkey path.
        /// </summary>
        static readonly string REGISTRY_ROOT = @"Software\VeldetorTests\Utilities" + Guid.NewGuid().ToString("N") + @"\";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own file name.
        /// </summary>
        readonly string _configFile = Path.Combine(Path.GetTempPath(), "VeldetorConfig" + Guid.NewGuid().ToString("N") + ".config");

        public ConfigRegistryTests()
        {
            // The startup section is read as name/value pairs, while the other sections are single
            // tags read by their attributes. The blank entry in "Alpha, ,Beta" is expected to
            // vanish from StartupClasses.
            File.WriteAllText(_configFile, @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""veldetor"">
      <section name=""database"" type=""System.Configuration.SingleTagSectionHandler"" />
      <section name=""mainform"" type=""System.Configuration.SingleTagSectionHandler"" />
      <section name=""startup"" type=""System.Configuration.NameValueSectionHandler"" />
      <section name=""diagnostics"" type=""System.Configuration.SingleTagSectionHandler"" />
    </sectionGroup>
  </configSections>
  <appSettings>
    <add key=""Veldetor.Registry.Root"" value=""" + REGISTRY_ROOT + @""" />
  </appSettings>
  <veldetor>
    <database startup=""Host.Db,Host"" manager=""Host.Manager,Host"" />
    <mainform type=""Host.MainForm,Host"" interactive=""false"" />
    <startup>
      <add key=""clients"" value=""Alpha, ,Beta"" />
      <add key=""insurers"" value=""Gamma"" />
      <add key=""other"" value=""Host.Boot,Host"" />
    </startup>
    <diagnostics use=""false"" logFile=""%TEMP%\veldetor%TRY%.log"" maxLogFileSize=""12"" showConsole=""true"" />
  </veldetor>
</configuration>");
        }

        public void Dispose()
        {
            // Back to the test host's own configuration.
            Config.Initialize(new[] { "/config:" + AppDomain.CurrentDomain.SetupInformation.ConfigurationFile });
            // This runs after Initialize and drops the override that the registry test sets with
            // UseConfigFile.
            Config.UseConfigFile(null);
            File.Delete(_configFile);
        }

        [Fact]
        public void Config_ReadsVeldetorSectionsFromConfigFileArgument()
        {
            // The path is wrapped in quotes, so the parser must strip them to find the file.
            Config.Initialize(new[] { "/readonly", "/config:\"" + _configFile + "\"" });
            Config config = new Config();

            Assert.True(config.ReadOnly);
            Assert.Equal("Host.Db,Host", config.DatabaseStartup);
            Assert.Equal("Host.Manager,Host", config.DatabaseManager);
            Assert.Equal("Host.MainForm,Host", config.MainForm);
            Assert.False(config.Interactive);
            // Each client name expands to Veldetor.Client.<name>.Start and each insurer to
            // Veldetor.Insurers.<name>.Start. The "other" entry passes through unchanged. The
            // order is clients, then insurers, then other, and the blank client yields no entry.
            Assert.Equal(new[] {
                "Veldetor.Client.Alpha.Start,Veldetor.Client.Alpha",
                "Veldetor.Client.Beta.Start,Veldetor.Client.Beta",
                "Veldetor.Insurers.Gamma.Start,Veldetor.Insurers.Gamma",
                "Host.Boot,Host" }, config.StartupClasses);
            Assert.False(config.UseDiagnostics);
            // The environment-variable markers are returned unexpanded.
            Assert.Equal(@"%TEMP%\veldetor%TRY%.log", config.LogFile);
            Assert.Equal(12, config.MaxLogFileSize);
            Assert.True(config.ShowConsole);
            Assert.Equal(REGISTRY_ROOT, config.AppSettings("Veldetor.Registry.Root"));
            Assert.Null(config.AppSettings("missing"));
        }

        [Fact]
        public void Registry_WritesAndReadsTheSmtpMailSetting()
        {
            // The registry root is then taken from this file's Veldetor.Registry.Root setting, so
            // all writes land under REGISTRY_ROOT.
            Config.UseConfigFile(_configFile);
            Registry registry = TelraraApp.GetRegistry(Registry.Root.Machine);
            try
            {
                // The three-argument indexer returns its default when the value is absent; the
                // fresh root guarantees it is absent.
                Assert.Equal("smtp.mailhost.example", registry["SmtpMail", "Server", "smtp.mailhost.example"]);
                registry["SmtpMail", "Server"] = "127.0.0.1";
                registry["SmtpMail", "Secure"] = true;
                registry["SmtpMail", "Port"] = 2525;
                Assert.Equal("127.0.0.1", registry["SmtpMail", "Server", "smtp.mailhost.example"]);
                Assert.True(registry["SmtpMail", "Secure", false]);
                Assert.Equal(2525, registry["SmtpMail", "Port", 25]);
                Assert.False(registry["SmtpMail", "Server", false]);
                // The text after '=' is kept with its leading space untrimmed.
                Assert.Equal(" b", registry.GetValue("{a=1, b= b}", "b"));
                // Opening the raw key shows that the bool true was stored as the number 1.
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_ROOT + "SmtpMail"))
                    Assert.Equal(1, key.GetValue("Secure"));
            }
            finally
            {
                // The key name is given without its trailing separator. Passing false means no
                // exception is thrown if the tree was never created.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(REGISTRY_ROOT.TrimEnd('\\'), false);
            }
        }
    }
}
