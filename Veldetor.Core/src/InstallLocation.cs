using System;

namespace Veldetor.Core
{
    /// <summary>
    /// Where the application is installed and run from.
    /// </summary>
    [Flags]
    public enum InstallLocation
    {
        /// <summary>
        /// Local and Default share the value 0, so HasFlag on either one is always true.
        /// </summary>
        Local = 0,
        Default = 0,
        /// <summary>
        /// Bit flag values. The eVeldetor_n members combine 512 and 256 with a low number from 1 to
        /// 3.
        /// </summary>
        RemoteDesktop = 256,
        eVeldetor = 512,
        eVeldetor_1 = 769,
        eVeldetor_2 = 770,
        eVeldetor_3 = 771,
        Web = 1024,
    }
}
