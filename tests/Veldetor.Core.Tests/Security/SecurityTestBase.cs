/*
 * Gives the security tests a private config and a known set of users: UseConfig writes a temp
 * config whose security section names MemoryPersist, Seed logs in as administrator, adds roles and
 * users and saves them into MemoryPersist's static bytes, and Dispose drops the config file
 * override and deletes the file. The dialog helpers act from WinForms timers, which tick inside
 * the modal loop of whatever ShowDialog the test starts next.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Veldetor.Core.Security;

namespace Veldetor.Core.Tests.Security
{
    /// <summary>
    /// The host's part: an ISecurityPersist, kept in memory so the next InitSecurity reads what was saved.
    /// </summary>
    public class MemoryPersist : ISecurityPersist
    {
        /// <summary>
        /// Static, so whatever instance the config's persist type name yields shares its bytes with
        /// the tests; null means nothing was saved.
        /// </summary>
        public static byte[] Data;

        public byte[] ReadSecurityData() { return Data; }

        public void WriteSecurityData(byte[] data) { Data = data; }
    }

    /// <summary>
    /// Writes a config file with a veldetor/security section and persists the users anna (password
    /// geheim; Sales, Staff) and bert (the current Windows name; ReadOnly) with those three roles.
    /// </summary>
    public abstract class SecurityTestBase : IDisposable
    {
        protected const string ADMIN_PASSWORD = "Adm1n";
        /// <summary>
        /// A GUID in the name gives each test instance its own file, as xUnit builds a new instance
        /// for every test.
        /// </summary>
        readonly string _configFile = Path.Combine(Path.GetTempPath(), "VeldetorSecurity" + Guid.NewGuid().ToString("N") + ".config");

        protected TelraraSecurity Secure { get { return TelraraApp.Secure; } }

        /// <summary>
        /// provider and adminPassword are inserted as they are, so they must hold no quote or
        /// markup character for the XML to stay readable.
        /// </summary>
        protected void UseConfig(string provider, string adminPassword)
        {
            File.WriteAllText(_configFile, @"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""veldetor"">
      <section name=""security"" type=""System.Configuration.SingleTagSectionHandler"" />
    </sectionGroup>
  </configSections>
  <veldetor>
    <security provider=""" + provider + @""" persist=""Veldetor.Core.Tests.Security.MemoryPersist,Veldetor.Core.Tests"" adminPassword=""" + adminPassword + @""" />
  </veldetor>
</configuration>");
            Config.UseConfigFile(_configFile);
        }

        protected void Seed(string provider)
        {
            UseConfig(provider, ADMIN_PASSWORD);
            // Clears what an earlier test saved, so InitSecurity starts from no stored users.
            MemoryPersist.Data = null;
            Secure.InitSecurity(new[] { "/password:" + ADMIN_PASSWORD });
            // Roles come first, since a user's AddRole skips names that Secure.Roles doesn't hold.
            foreach (string role in new[] { "Staff", "Sales", "ReadOnly" })
                Secure.Roles.Add(role);
            User anna = new User("anna", "Anna", "geheim");
            anna.AddRole("Sales");
            anna.AddRole("Staff");
            User bert = new User("bert", "Bert", "b3rt");
            bert.WindowsName = WindowsIdentity.GetCurrent().Name;
            bert.AddRole("ReadOnly");
            Secure.Users.Add(bert);
            Secure.Users.Add(anna);
            // Save writes through the configured persist type into MemoryPersist.Data, where later
            // InitSecurity calls read it.
            Secure.Save();
        }

        /// <summary>
        /// Single throws when no user, or more than one, has exactly this name.
        /// </summary>
        protected User FindUser(string name)
        {
            return Secure.Users.ToArray().Single(u => u.Name == name);
        }

        public void Dispose()
        {
            Config.UseConfigFile(null);
            File.Delete(_configFile);
        }

        #region Driving the dialogs

        /// <summary>
        /// Answers the next dialog of type T once it shows, from the message loop of its ShowDialog.
        /// </summary>
        protected static void Answer<T>(Action<T> answer) where T : Form
        {
            // A WinForms timer ticks on this thread's message loop, so its handler runs while the
            // modal dialog pumps messages.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null)
                    return;
                // Stopped before answer runs, so the handler can't fire again while the answer
                // closes the form or opens another dialog.
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        protected static TControl Find<TControl>(Control form, string name) where TControl : Control
        {
            // Searches nested controls too; Single throws if the name is missing or used twice.
            return (TControl)form.Controls.Find(name, true).Single();
        }

        protected static void Type(Control form, string textBox, string text)
        {
            Find<TextBox>(form, textBox).Text = text;
        }

        protected static void Click(Control form, string button)
        {
            Find<Button>(form, button).PerformClick();
        }

        #endregion
    }
}
