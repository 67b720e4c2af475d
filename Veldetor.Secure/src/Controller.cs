using System;
using Veldetor.Secure.Store;

namespace Veldetor.Secure
{
	/// <summary>Base of the controllers: keeps the <see cref="Store.IStore"/> whose keys the process uses.</summary>
	public abstract class Controller
	{
		#region Fields
		private IStore store;
		#endregion

		#region Constructors
		/// <summary>Controller</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that the process has.</param>
		protected Controller(IStore store)
		{
			this.store = store;
		}
		#endregion

		#region Properties
		public IStore Store { get { return store; } }
		#endregion
	}
}
