using System;

namespace Veldetor.Secure
{
	/// <summary>The exception that is thrown when the <see cref="Security.Cryptography.SymmetricAlgorithm.Key"/> size is invalid.</summary>
	internal class InvalidKeySizeException : ArgumentException
	{
		/// <summary>InvalidKeySizeException</summary>
		public InvalidKeySizeException()
			: base("The given key size is invalid.") {}
		/// <summary>InvalidKeySizeException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidKeySize">The argument value of the exception.</param>
		public InvalidKeySizeException(string paramName, int invalidKeySize)
			: base("The given key size is invalid. (" + invalidKeySize + ")", paramName) {}
	}
}
