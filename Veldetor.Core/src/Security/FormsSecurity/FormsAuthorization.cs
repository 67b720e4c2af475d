/*
 * Authorizes a Windows Forms user either from the command line or from a logon dialog.
 * ParseCommandline lets the context resolve the user and admin flag; Initialize then returns early
 * if a user is already set. Otherwise it shows FormsLogon and matches the entered name
 * case-insensitively and password case-sensitively against context.Users. An admin password
 * replaces any match with a synthetic administrator. Running is allowed only while CurrentUser is
 * set.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace Veldetor.Core.Security.FormsSecurity
{
    // we leave the default access level --> internal
    internal class FormsAuthorization : IAuthorizationProvider
    {
        #region IAuthorizationProvider Members

        public void ParseCommandline ( TelraraSecurity context, string[] args )
        {
            bool isAdmin;
            CurrentUser = context.ParseCommandline( args, out isAdmin );
            IsAdministrator = isAdmin;
        }

        public User GetCurrentUser(TelraraSecurity context)
        {
            return CurrentUser;
        }

        public void Initialize(TelraraSecurity context)
        {
            if ( CurrentUser != null )
                return;

            using (var dlg = new FormsLogon())
            {
                if ( dlg.ShowDialog () == DialogResult.OK )
                {
                    // the user can log in as administrator, then the
                    // username will be empty --> test for admin equality
                    foreach( var user in context.Users )
                        if (string.Compare(user.Name, dlg.txtUserName.Text, true) == 0)
                            if ( string.Compare ( user.Password, dlg.txtPassword.Text, false ) == 0)
                            {
                                CurrentUser = user;
                                break;
                            }

                    // This check runs even when a user matched above, and a true result overwrites
                    // that user with the synthetic administrator.
                    if (context.IsAdminPassword(dlg.txtPassword.Text))
                    {
                        IsAdministrator = true;
                        CurrentUser = new User("Veldetor", "Veldetor", "Veldetor");
                        Trace.WriteLine("Entering using temporary admin permissions");
                    }
                }
            }
        }


        public bool UpgradeToAdmin(TelraraSecurity context, object owner)
        {
            using (var form = new AdminLoginForm())
            {
                // owner must be an IWin32Window, or the cast throws. A user who is already logged
                // in keeps that identity and only gains admin rights.
                if (form.ShowDialog((IWin32Window)owner) == DialogResult.OK)
                {
                    if ( CurrentUser == null )
                        CurrentUser = new User("Veldetor", "Veldetor", "Veldetor");

                    IsAdministrator = true;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Null after a cancelled dialog or a failed match, so execution is refused.
        /// </summary>
        public bool ExecutionAllowed(TelraraSecurity context)
        {
            return CurrentUser != null;
        }

        public bool IsAdministrator { get; private set; }

        public bool IsLoggedIn
        {
            get { return ( CurrentUser != null ); }
        }

        public User CurrentUser { get; private set; }

        #endregion
    }
}
