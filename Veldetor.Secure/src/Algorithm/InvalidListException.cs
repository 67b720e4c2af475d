using System;

namespace Veldetor.Secure.Algorithm
{
	/// <summary>Exception that is thrown when <see cref="Algorithm.IAlgorithm"/> method tries to permit adding a command list.</summary>
	/// <remarks>Inherits responsibility for managing the exception thrown by <see cref="Algorithm.IAlgorithm"/> methods.</remarks>
	public class InvalidListException : ArgumentException
	{
		/// <summary>InvalidListException</summary>
		public InvalidListException()
			: base("The given list is invalid.") {}
		/// <summary>InvalidListException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidList">The argument value of the exception.</param>
		public InvalidListException(string paramName, CommandList invalidList)
			: base("The given list is invalid. (" + invalidList.ToString() + ")", paramName) {}
	}
}
