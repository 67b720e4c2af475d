using System;

namespace Veldetor.Secure.Algorithm
{
	/// <summary>Exception that is thrown when <see cref="AlgorithmID"/> is given an invalid version.</summary>
	internal class InvalidVersionException : ArgumentException
	{
		/// <summary>InvalidVersionException</summary>
		public InvalidVersionException()
			: base("The given version is invalid.") {}
		/// <summary>InvalidVersionException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidVersion">The argument value of the exception.</param>
		public InvalidVersionException(string paramName, int invalidVersion)
			: base("The given version is invalid. (" + invalidVersion + ")", paramName) {}
	}
}
