using System;

namespace Veldetor.Secure.Store
{
	/// <summary>Exception that is thrown when <see cref="FolderStore.GetEntry(int,string) FolderStore.GetEntry"/> and <see cref="ZipStore.GetEntry(int,string) ZipStore.GetEntry"/> method tries to get invalid name from the storage.</summary>
	internal class InvalidNameException : ArgumentException
	{
		/// <summary>InvalidNameException</summary>
		public InvalidNameException()
			: base("The given name is invalid.") {}
		/// <summary>InvalidNameException</summary>
		/// <param name="paramName">The name of the parameter that caused the exception. </param>
		/// <param name="invalidName">The argument value of the exception.</param>
		public InvalidNameException(string paramName, string invalidName)
			: base("The given name is invalid. (" + invalidName + ")", paramName) {}
	}
}
