using System;
using System.Collections.Generic;
using Veldetor.Secure.Store;

namespace Veldetor.Secure.Parameters
{
	/// <summary>The principals selected for a process, looked up in the store the controller extends them with.</summary>
	public class AddressParameters : IExtendible
	{
		#region Fields
		private IStore store;
		private List<int> selected = new List<int>();
		#endregion

		#region Constructors
		/// <summary>AddressParameters</summary>
		public AddressParameters() {}
		#endregion

		#region Properties
		public IStore Store { get { return store; } }
		/// <summary>The selected IDs in the order they were selected.</summary>
		public int[] SelectedPrincipals { get { return selected.ToArray(); } }
		#endregion

		#region Methods
		internal void Extend(IStore store)
		{
			if (!Extended()) this.store = store;
		}
		public bool Extended()
		{
			return (store != null) ? true : false;
		}

		/// <returns>True, if the ID was newly selected, otherwise false.</returns>
		public virtual bool Select(int ID)
		{
			if (Selected(ID)) return false;

			selected.Add(ID);

			return true;
		}
		/// <returns>True, if the ID was selected before, otherwise false.</returns>
		public virtual bool Unselect(int ID)
		{
			return selected.Remove(ID);
		}
		public bool Selected(int ID)
		{
			return selected.Contains(ID);
		}
		#endregion
	}
}
