using System;

namespace Veldetor.Secure.Algorithm
{
	/// <summary>Exception that is thrown when <see cref="AlgorithmID"/> is given an invalid ID.</summary>
	internal class InvalidIDException : ArgumentException
	{
		/// <summary>InvalidIDException</summary>
		public InvalidIDException()
			: base("The given ID is invalid.") {}
		/// <summary>InvalidIDException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidID">The argument value of the exception.</param>
		public InvalidIDException(string paramName, int invalidID)
			: base("The given ID is invalid. (" + invalidID + ")", paramName) {}
	}
}
