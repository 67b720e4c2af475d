using System;

namespace Veldetor.Secure.Store
{
	/// <summary>Exception that is thrown when <see cref="Store.Store.SetInfo(int,Parameters.AddressParameters.Information) Store.SetInfo"/> method tries to register registerd ID to the storage.</summary>
	internal class RegisteredIDException : ArgumentException
	{
		/// <summary>
		/// Used when an ID already belongs to another principal. The other overload adds the ID and
		/// parameter name to the message.
		/// </summary>
		public RegisteredIDException()
			: base("The given ID is registered to another principal.") {}
		/// <summary>RegisteredIDException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="registeredID">The argument value of the exception.</param>
		public RegisteredIDException(string paramName, int registeredID)
			: base("The given ID is registered to another principal. (" + registeredID + ")", paramName) {}
	}
}
