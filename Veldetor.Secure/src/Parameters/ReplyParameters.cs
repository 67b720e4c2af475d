/*
 * Adds an RSA public key for each selected ID on top of the request flags, keeping both maps in
 * step. Select with parameters stores the key and marks the flag true, and Unselect drops both.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Veldetor.Secure.Parameters
{
	[Serializable]
	public class ReplyParameters : RequestParameters
	{
		#region Fields
		private Dictionary<int, RSAParameters> parameters = new Dictionary<int, RSAParameters>();
		#endregion

		#region Constructors
		/// <summary>ReplyParameters</summary>
		public ReplyParameters() {}
		#endregion

		#region methods
		public RSAParameters Parameters(int ID)
		{
			if (!Selected(ID)) throw new UnselectedIDException("ID", ID);

			try
			{
				RSAParameters get;

				// An ID selected without parameters yields the default RSAParameters, whose fields
				// are all null.
				parameters.TryGetValue(ID, out get);

				return get;
			}
			catch (Exception) { throw; }
		}

		public override bool Select(int ID)
		{
			return base.Select(ID, false);
		}
		public override bool Select(int ID, bool privateFlag)
		{
			return base.Select(ID, false);
		}
		public bool Select(int ID, RSAParameters parameters)
		{
			if (!ValidParameters(parameters)) throw new InvalidParametersException("parameters", parameters);

			try
			{
				// Removing first lets a reselected ID overwrite its key instead of throwing a
				// duplicate-key error.
				this.parameters.Remove(ID);
				this.parameters.Add(ID, parameters);
			}
			catch (Exception) { throw; }

			return base.Select(ID, true);
		}
		public override bool Unselect(int ID)
		{
			try
			{
				parameters.Remove(ID);
			}
			catch (Exception) { throw; }

			return base.Unselect(ID);
		}

		public static bool ValidParameters(RSAParameters parameters)
		{
			// Only Exponent and Modulus are required, which is enough for a public key; the
			// private fields may stay null.
			if (parameters.Exponent == null) return false;
			if (parameters.Modulus == null) return false;

			return true;
		}
		#endregion
	}
}
