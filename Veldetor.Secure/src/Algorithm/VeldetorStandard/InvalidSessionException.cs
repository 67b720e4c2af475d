/*
 * Argument error for unusable session parameters; the fuller form carries the parameter name and
 * the session's ToString text.
 */
using System;

namespace Veldetor.Secure.Algorithm.VeldetorStandard
{
	internal class InvalidSessionException : ArgumentException
	{
		public InvalidSessionException()
			: base("The given session parameters are invalid.") {}
		public InvalidSessionException(string paramName, SessionParameters invalidSession)
			: base("The given session parameters are invalid. (" + invalidSession.ToString() + ")", paramName) {}
	}
}
