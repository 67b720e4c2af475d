using System;

namespace Veldetor.Secure.Parameters
{
	/// <summary>Exception that is thrown when <see cref="TargetParameters"/> is not valid for passing the <see cref="Algorithm.IAlgorithm"/> method.</summary>
	/// <remarks>Inherits responsibility for managing the exception thrown by <see cref="Algorithm.IAlgorithm"/> methods.</remarks>
	internal class InvalidTargetException : ArgumentException
	{
		/// <summary>InvalidTargetException</summary>
		public InvalidTargetException()
			: base("The given target parameters are invalid.") {}
		/// <summary>InvalidTargetException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidTarget">The argument value of the exception.</param>
		public InvalidTargetException(string paramName, TargetParameters invalidTarget)
			: base("The given target parameters are invalid. (" + invalidTarget + ")", paramName) {}
	}
}
