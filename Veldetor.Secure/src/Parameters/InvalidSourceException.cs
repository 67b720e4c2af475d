using System;

namespace Veldetor.Secure.Parameters
{
	/// <summary>Exception that is thrown when <see cref="SourceParameters"/> is not valid for passing the <see cref="Algorithm.IAlgorithm"/> method.</summary>
	/// <remarks>Inherits responsibility for managing the exception thrown by <see cref="Algorithm.IAlgorithm"/> methods.</remarks>
	internal class InvalidSourceException : ArgumentException
	{
		/// <summary>InvalidSourceException</summary>
		public InvalidSourceException()
			: base("The given source parameters are invalid.") {}
		/// <summary>InvalidSourceException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidSource">The argument value of the exception.</param>
		public InvalidSourceException(string paramName, SourceParameters invalidSource)
			: base("The given source parameters are invalid. (" + invalidSource + ")", paramName) {}
	}
}
