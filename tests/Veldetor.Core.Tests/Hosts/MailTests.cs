/*
 * Tests of the two mail routes. SmtpMail.Send runs in a separate application domain against an
 * SMTP server started for the test. The delivered mail is then read back from the server's maildir
 * and checked for its body, its attachment and the encoded file name. Mapi.SendMail writes into
 * the folder that MAPI_OUTBOX names, where the message text and the attachment are checked file by
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Veldetor.Core;
using Veldetor.Core.Mail;
using Xunit;

namespace Veldetor.Core.Tests.Hosts
{
    public class MailTests : IDisposable
    {
        /// <summary>
        /// The non-ASCII letter in this name forces the mail to encode it, and the test expects
        /// more than one encoded word for it.
        /// </summary>
        const string ATTACHMENT = "Bericht über das Jahr 2024.txt";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "VeldetorMail" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Each test object gets a fresh key under the local machine's registry; Dispose removes
        /// its tree and passes over a key that was never made.
        /// </summary>
        readonly string _registryRoot = @"Software\VeldetorTests\Mail" + Guid.NewGuid().ToString("N") + @"\";

        public MailTests()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, ATTACHMENT), "Attached report");
        }

        public void Dispose()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(_registryRoot.TrimEnd('\\'), false);
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// SmtpClient takes its port from the application configuration only, so the mail is sent
        /// from an application domain whose configuration names the server's port; the server
        /// (python3-aiosmtpd) writes what it receives into a maildir.
        /// </summary>
        [Fact]
        public void SmtpMail_Send_DeliversTheMailWithItsAttachmentToTheServer()
        {
            // Port 0 makes the system pick a free port; the listener is stopped at once so the
            // SMTP server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string config = Path.Combine(_dir, "smtp.config");
            File.WriteAllText(config, @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <appSettings>
    <add key=""Veldetor.Registry.Root"" value=""" + _registryRoot + @""" />
  </appSettings>
  <system.net>
    <mailSettings>
      <smtp>
        <network port=""" + port + @""" />
      </smtp>
    </mailSettings>
  </system.net>
</configuration>");
            string maildir = Path.Combine(_dir, "maildir");
            using (Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -c aiosmtpd.handlers.Mailbox -l 127.0.0.1:" + port + " \"" + maildir + "\"") { UseShellExecute = false }))
            {
                // ApplicationBase is the test's own folder, so the new domain loads the same
                // assemblies, and ConfigurationFile gives it the file just written.
                AppDomain domain = AppDomain.CreateDomain("SmtpMail", null,
                    new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
                try
                {
                    WaitForServer(port);
                    // DoCallBack takes a static method without arguments, so the paths go in and
                    // the result comes back through the domain's data slots.
                    domain.SetData("config", config);
                    domain.SetData("attachment", Path.Combine(_dir, ATTACHMENT));
                    domain.DoCallBack(SendMail);
                    Assert.True((bool)domain.GetData("sent"));
                }
                finally
                {
                    // This runs on failure too, so neither the domain nor the server process
                    // outlives the test; the maildir is read only after this.
                    AppDomain.Unload(domain);
                    server.Kill();
                }
            }

            string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(maildir, "new")).Single());
            Assert.Contains("To: to@example.org", mail);
            Assert.Contains("Subject: Report", mail);
            Assert.Contains("See the attachment.", mail);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("Attached report")), mail);
            // EncodeName splits the name into UTF-8 base64 encoded words; together they give it back.
            MatchCollection words = Regex.Matches(Regex.Match(mail, "filename=\"(.*)\"").Groups[1].Value, @"=\?UTF-8\?B\?(.*?)\?=");
            Assert.True(words.Count > 1);
            // The bytes of all words are joined before a single UTF-8 decoding, so a character
            // split across two words still decodes.
            Assert.Equal(ATTACHMENT, Encoding.UTF8.GetString(words.Cast<Match>().SelectMany(w => Convert.FromBase64String(w.Groups[1].Value)).ToArray()));
        }

        static void SendMail()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            // This runs inside the new domain. The configuration is loaded there, and the machine
            // registry entry for the server is pointed at loopback before sending.
            Config.UseConfigFile((string)domain.GetData("config"));
            TelraraApp.GetRegistry(Registry.Root.Machine)["SmtpMail", "Server"] = "127.0.0.1";

            domain.SetData("sent", SmtpMail.Send("from@example.org", new[] { "to@example.org" }, "Report", "See the attachment.",
                new[] { (string)domain.GetData("attachment") }));
        }

        /// <summary>
        /// Tries to connect every 100 ms. Attempts 0 to 99 swallow the SocketException and sleep,
        /// and attempt 100 lets it through, so it gives up after about 10 seconds.
        /// </summary>
        static void WaitForServer(int port)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return;
                    }
                }
                catch (SocketException) when (i < 100)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void Mapi_SendMail_LeavesTheMessageWithItsAttachmentInTheOutbox()
        {
            string outbox = Path.Combine(_dir, "outbox");
            // The variable is reset to null in the finally block so later tests do not write into
            // this folder.
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", outbox);
            try
            {
                Mapi.SendMail(new[] { "to@example.org" }, "Report", "See the attachment.", new[] { Path.Combine(_dir, ATTACHMENT) });

                string message = Directory.GetDirectories(outbox).Single();
                Assert.Equal("To: to@example.org <to@example.org>\nSubject: Report\n\nSee the attachment.\n",
                    File.ReadAllText(Path.Combine(message, "message.txt")));
                Assert.Equal("Attached report", File.ReadAllText(Path.Combine(message, ATTACHMENT)));

                // A missing attachment comes back as MAPI_E_ATTACHMENT_NOT_FOUND (11).
                ApplicationException e = Assert.Throws<ApplicationException>(() =>
                    Mapi.SendMail(new[] { "to@example.org" }, "Report", "", new[] { Path.Combine(_dir, "missing.txt") }));
                Assert.Equal("Error sending mail: 11", e.Message);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MAPI_OUTBOX", null);
            }
        }
    }
}
