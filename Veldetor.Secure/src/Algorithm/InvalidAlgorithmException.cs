using System;

namespace Veldetor.Secure.Algorithm
{
	/// <summary>Exception that is thrown when <see cref="Setup.Client.ClientController"/> method tries to permit registering an algorithm into a AlgorithmFactory.</summary>
	internal class InvalidAlgorithmException : ArgumentException
	{
		public InvalidAlgorithmException()
			: base("The given algorithm is invalid.") {}
		/// <summary>
		/// String concatenation turns a null algorithm into an empty part of the message.
		/// </summary>
		public InvalidAlgorithmException(string paramName, IAlgorithm invalidAlgorithm)
			: base("The given algorithm is invalid. (" + invalidAlgorithm + ")", paramName) {}
	}
}
