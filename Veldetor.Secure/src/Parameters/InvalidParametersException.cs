using System;
using System.Security.Cryptography;

namespace Veldetor.Secure.Parameters
{
	/// <summary>Exception that is thrown when <see cref="ReplyParameters"/> is given RSA parameters without a public key.</summary>
	internal class InvalidParametersException : ArgumentException
	{
		/// <summary>InvalidParametersException</summary>
		public InvalidParametersException()
			: base("The given RSA parameters are invalid.") {}
		/// <summary>InvalidParametersException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidParameters">The argument value of the exception.</param>
		public InvalidParametersException(string paramName, RSAParameters invalidParameters)
			: base("The given RSA parameters are invalid. (" + invalidParameters + ")", paramName) {}
	}
}
