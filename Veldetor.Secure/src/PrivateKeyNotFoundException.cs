using System;

namespace Veldetor.Secure
{
    /// <summary>
    /// Represents errors that occur when a private key not found.
    /// </summary>
    public class PrivateKeyNotFoundException : System.Exception
    {
        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        public PrivateKeyNotFoundException(string msg, System.Exception innerExcption): base(msg, innerExcption) { }
    }
}
