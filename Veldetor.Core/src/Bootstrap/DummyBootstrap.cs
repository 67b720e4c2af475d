/*
 * Startup.StartBootClasses uses this when no bootstrapper was set, so splash and feedback calls do
 * nothing.
 */
using System;

namespace Veldetor.Core.Bootstrap
{
    class DummyBootstrap : IBootstrapper
    {
        #region IBootstrapper Members

        public void KillSplashForm()
        {
        }

        public void GiveUserFeedBack(string message)
        {
        }

        public void Abort(string title, string msgShort, string msgDetail)
        {
            // The messages are dropped and the process ends with exit code 1.
            Environment.Exit(1);
        }

        #endregion
    }
}
