using System;

namespace Veldetor.Secure.Parameters {
	/// <summary>
	/// A library-local interface with the same name as System.IDisposable, so it does not work with
	/// using statements.
	/// </summary>
	internal interface IDisposable {
		void Dispose();
	} // interface IDisposable
} // namespace Veldetor.Secure.Parameters
