/*
 * Argument exception for a bad key; concatenating the byte array puts its type name,
 * System.Byte[], into the message, not its bytes.
 */
using System;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	internal class InvalidKeyException : ArgumentException {
		public InvalidKeyException()
			: base("The given key is invalid.") {
		}

		public InvalidKeyException(string paramName, byte[] invalidKey)
			: base("The given key is invalid. (" + invalidKey + ")", paramName) {
		}
	} // class InvalidKeyException
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
