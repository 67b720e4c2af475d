using System;

namespace Veldetor.Secure.Algorithm
{
	/// <summary>Exception that is thrown when an algorithm id is invalid or names no known algorithm.</summary>
	internal class InvalidAlgorithmIDException : ArgumentException
	{
		/// <summary>InvalidAlgorithmIDException</summary>
		public InvalidAlgorithmIDException()
			: base("The given algorithm id is invalid.") {}
		/// <summary>InvalidAlgorithmIDException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidAlgorithmID">The argument value of the exception.</param>
		public InvalidAlgorithmIDException(string paramName, AlgorithmID invalidAlgorithmID)
			: base("The given algorithm id is invalid. (" + invalidAlgorithmID.ID + ", " + invalidAlgorithmID.Version + ")", paramName) {}
	}
}
