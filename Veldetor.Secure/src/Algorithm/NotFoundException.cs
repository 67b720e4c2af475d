using System;

namespace Veldetor.Secure.Algorithm
{
	/// <summary>Exception</summary>
	/// <remarks>Inherits responsibility for managing the exception thrown by <see cref="Algorithm.IAlgorithm"/> methods.</remarks>
	internal class NotFoundException : Exception
	{
		/// <summary>
		/// This sets no message or parameter name, so the base Exception default message applies.
		/// </summary>
		public NotFoundException() {}
	}
}
