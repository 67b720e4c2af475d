/*
 * Authorizes the current Windows login against the configured users. ParseCommandline can set the
 * user and admin flag first, and Initialize then keeps that result. Otherwise Initialize compares
 * the authenticated Windows account name against each user's WindowsName case-insensitively,
 * taking the first match. UpgradeToAdmin grants admin rights through AdminLoginForm, and execution
 * is allowed for an admin or any matched user.
 */
using System;
using System.Security.Principal;
using System.Windows.Forms;

namespace Veldetor.Core.Security.WindowsSecurity
{
    internal class WindowsAuthorization : IAuthorizationProvider
    {
        #region Member Variables

        /// <summary>
        /// Set only by ParseCommandline and UpgradeToAdmin; Initialize never changes it.
        /// </summary>
        private bool     _isAdmin;

        #endregion // Member Variables

        public void ParseCommandline ( TelraraSecurity context, string[] args )
        {
            bool isAdmin;
            CurrentUser = context.ParseCommandline( args, out isAdmin );
            _isAdmin = isAdmin;
        }

        public void Initialize(TelraraSecurity context)
        {
            // get the current user by windows login

            if ( CurrentUser != null )
                return;

            if ( WindowsIdentity.GetCurrent().IsAuthenticated )
            {
                // Both sides are upper-cased, so the match ignores case; the loop leaves
                // CurrentUser null when no user matches.
                var windowsName = WindowsIdentity.GetCurrent().Name.ToUpper();

                foreach ( var user in context.Users )
                {
                    if ( user.WindowsName.ToUpper().Equals ( windowsName ) )
                    {
                        CurrentUser = user;
                        return;
                    }
                }
            }

            return;
        }

        public bool UpgradeToAdmin(TelraraSecurity context, object owner)
        {
            using ( var form = new AdminLoginForm () )
            {
                if  ( form.ShowDialog ((IWin32Window) owner) == DialogResult.OK )
                {
                    // A synthetic user is created when none matched, so a successful upgrade also
                    // makes IsLoggedIn true.
                    if ( CurrentUser == null )
                        CurrentUser = new User("Veldetor", "Veldetor", "Veldetor");
                    _isAdmin = true;
                    return true;
                }

                return false;
            }
        }

        public bool ExecutionAllowed(TelraraSecurity context)
        {
            // An administrator without a user, as ParseCommandline can produce, is still allowed
            // to run.
            return IsAdministrator || CurrentUser != null;
        }

        #region Public Properties

        public bool IsAdministrator
        {
            get { return _isAdmin; }
        }

        public bool IsLoggedIn
        {
            get { return ( CurrentUser != null ); }
        }

        public User CurrentUser { get; private set; }

        #endregion // Properties
    }
}
