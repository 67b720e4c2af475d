using System;

namespace Veldetor.Secure.Store
{
	/// <summary>Exception that is thrown when <see cref="ReadStore.GetInfo"/> method tries to get invalid ID from the storage.</summary>
	internal class UnregisteredIDException : ArgumentException
	{
		/// <summary>UnregisteredIDException</summary>
		public UnregisteredIDException()
			: base("The given ID is not registered to principal.") {}
		/// <summary>UnregisteredIDException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="unregisteredID">The argument value of the exception.</param>
		public UnregisteredIDException(string paramName, int unregisteredID)
			: base("The given ID is not registered to principal. (" + unregisteredID + ")", paramName) {}
	}
}
