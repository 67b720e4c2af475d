using System;

namespace Veldetor.Secure.Parameters
{
	/// <summary>Exception that is thrown when <see cref="Parameters"/> method tries to get invalid ID from the <see cref="AddressParameters.Bucket"/>.</summary>
	internal class UnselectedIDException : ArgumentException
	{
		/// <summary>UnselectedIDException</summary>
		public UnselectedIDException()
			: base("The given ID is not selected.") {}
		/// <summary>UnselectedIDException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="unselectedID">The argument value of the exception.</param>
		public UnselectedIDException(string paramName, int unselectedID)
			: base("The given ID is not selected. (" + unselectedID + ")", paramName) {}
	}
}
