using System;

namespace Veldetor.Secure.Parameters
{
	/// <summary>Exception that is thrown when <see cref="AddressParameters"/> is not valid for passing the <see cref="Algorithm.IAlgorithm"/> method.</summary>
	/// <remarks>Inherits responsibility for managing the exception thrown by <see cref="Algorithm.IAlgorithm"/> methods.</remarks>
	internal class InvalidAddressException : ArgumentException
	{
		/// <summary>InvalidAddressException</summary>
		public InvalidAddressException()
			: base("The given address parameters are invalid.") {}
		/// <summary>InvalidAddressException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidAddress">The argument value of the exception.</param>
		public InvalidAddressException(string paramName, AddressParameters invalidAddress)
			: base("The given address parameters are invalid. (" + invalidAddress + ")", paramName) {}
	}
}
