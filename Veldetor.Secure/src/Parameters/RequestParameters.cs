/*
 * Keeps one boolean flag for each ID selected through the base address parameters. A flag is set
 * on Select, can be read or changed only while its ID stays selected, and is removed on Unselect.
 */
using System;
using System.Collections.Generic;

namespace Veldetor.Secure.Parameters
{
	public class RequestParameters : AddressParameters
	{
		#region Fields
		private Dictionary<int, bool> flags = new Dictionary<int, bool>();
		#endregion

		#region Constructors
		/// <summary>RequestParameters</summary>
		public RequestParameters() {}
		#endregion

		#region methods
		public bool PrivateFlag(int ID)
		{
			if (!Selected(ID)) throw new UnselectedIDException("ID", ID);

			try
			{
				bool get;

				flags.TryGetValue(ID, out get);

				return get;
			}
			catch (Exception) { throw; }
		}
		public void PrivateFlag(int ID, bool privateFlag)
		{
			if (!Selected(ID)) throw new UnselectedIDException("ID", ID);

			try
			{
				// Remove then Add overwrites an existing flag, where Add alone would throw on a
				// duplicate key.
				flags.Remove(ID);
				flags.Add(ID, privateFlag);
			}
			catch (Exception) { throw; }
		}

		public override bool Select(int ID)
		{
			// A plain selection records the flag as false.
			return Select(ID, false);
		}
		public virtual bool Select(int ID, bool privateFlag)
		{
			try
			{
				flags.Remove(ID);
				flags.Add(ID, privateFlag);
			}
			catch (Exception) { throw; }

			return base.Select(ID);
		}
		public override bool Unselect(int ID)
		{
			try
			{
				flags.Remove(ID);
			}
			catch (Exception) { throw; }

			return base.Unselect(ID);
		}
		#endregion
	}
}
