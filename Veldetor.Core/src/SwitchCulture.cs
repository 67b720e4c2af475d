/*
 * Temporarily switches the current thread's formatting culture and UI culture to one culture and
 * puts both back on Dispose, so it is meant for a using block. The constructor captures the old
 * cultures before overwriting them. Instances come only from the static To methods.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Veldetor.Core
{
    public class SwitchCulture : IDisposable
    {
        #region Public Static Methods

        #region ToTelraraCulture
        public static SwitchCulture ToTelraraCulture()
        {
            return To(Veldetor.Core.TelraraApp.TelraraCulture);
        }
        #endregion

        #region To Specific Culture
        public static SwitchCulture To(string cultureName)
        {
            // CreateSpecificCulture also accepts neutral names such as "de" and maps them to a
            // specific culture.
            return To(CultureInfo.CreateSpecificCulture(cultureName));
        }
        #endregion

        #region To Managed Culture
        public static SwitchCulture To(CultureInfo newCulture)
        {
            return new SwitchCulture(newCulture);
        }
        #endregion

        #endregion

        #region Private ctor

        private SwitchCulture (CultureInfo newCulture)
        {
            _savedCulture = Thread.CurrentThread.CurrentCulture;
            _savedUICulture = Thread.CurrentThread.CurrentUICulture;
            // Both cultures are set to the same object, so number and date formatting and resource
            // lookup switch together.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = newCulture;
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// These hold the values from before the switch. Dispose writes them back to whichever
        /// thread calls it.
        /// </summary>
        CultureInfo _savedCulture;
        CultureInfo _savedUICulture;
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            // Each culture is restored to its own saved value.
            Thread.CurrentThread.CurrentCulture = _savedCulture;
            Thread.CurrentThread.CurrentUICulture = _savedUICulture;
        }
        #endregion
    }
}
