/*
 * Argument error for a bad initialisation vector; its message shows the array's type name, since
 * byte arrays don't override ToString.
 */
using System;

namespace Veldetor.Secure.Algorithm.VeldetorStandard
{
	internal class InvalidIVException : ArgumentException
	{
		public InvalidIVException()
			: base("The given initialisation vector is invalid.") {}
		public InvalidIVException(string paramName, byte[] invalidIV)
			: base("The given initialisation vector is invalid. (" + invalidIV.ToString() + ")", paramName) {}
	}
}
