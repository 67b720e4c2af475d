using System;

namespace Veldetor.Secure.Store
{
	/// <summary>Exception that is thrown when <see cref="ReadStore.GetInfo"/> method tries to get invalid information from the storage.</summary>
	public class InvalidInfoException : ArgumentException
	{
		/// <summary>InvalidInfoException</summary>
		public InvalidInfoException()
			: base("The given information is invalid.") {}
		/// <summary>InvalidInfoException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidInfo">The argument value of the exception.</param>
		public InvalidInfoException(string paramName, object invalidInfo)
			: base("The given information is invalid. (" + invalidInfo.ToString() + ")", paramName) {}
	}
}
