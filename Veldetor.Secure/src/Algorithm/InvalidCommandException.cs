using System;

namespace Veldetor.Secure.Algorithm
{
	/// <summary>Exception that is thrown when <see cref="Command.Instance Command.Instance"/> method tries to permit executing command.</summary>
	/// <remarks>Inherits responsibility for managing the exception thrown by <see cref="Command.Instance Command.Instance"/> methods.</remarks>
	internal class InvalidCommandException : ArgumentException
	{
		/// <summary>InvalidCommandException</summary>
		public InvalidCommandException()
			: base("The given command is invalid.") {}
		/// <summary>InvalidCommandException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidCommand">The argument value of the exception.</param>
		public InvalidCommandException(string paramName, ICommand invalidCommand)
			: base("The given command is invalid. (" + invalidCommand.ToString() + ")", paramName) {}
	}
}
