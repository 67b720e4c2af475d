/*
 * Identifies an algorithm by a non-negative ID and version, compared by value so it can key hashed
 * collections. The parameterless form starts with both at -1, meaning not initialized, and
 * Initialize can fill it at most once.
 */
using System;

namespace Veldetor.Secure.Algorithm
{
	/// <remarks>This class is equality comparable, and it can also be used as the Key of a Hashable collection.</remarks>
	public class AlgorithmID : IInitializable
	{
		#region Fields
		private int id;
		private int version;
		#endregion

		#region Constructors
		/// <summary>AlgorithmID</summary>
		public AlgorithmID()
		{
			// -1 fails both ValidID and ValidVersion, so Initialized() reports false until
			// Initialize succeeds.
			id = -1;
			version = -1;
		}
		/// <summary>AlgorithmID</summary>
		public AlgorithmID(int ID, int version)
		{
			if (!ValidID(ID)) throw new InvalidIDException("ID", ID);
			if (!ValidVersion(version)) throw new InvalidVersionException("version", version);

			this.id = ID;
			this.version = version;
		}
		#endregion

		#region Properties
		internal bool Initialize(int ID, int version)
		{
			// Once both fields are non-negative the call returns false and keeps the old values,
			// without checking the new ones.
			if (!Initialized())
			{
				if (!ValidID(ID)) throw new InvalidIDException("ID", ID);
				if (!ValidVersion(version)) throw new InvalidVersionException("version", version);

				id = ID;
				this.version = version;

				return true;
			}

			return false;
		}
		public int ID { get { return id; } }
		public static bool ValidID(int ID)
		{
			if (ID < 0) return false;

			return true;
		}
		public int Version { get { return version; } }
		public static bool ValidVersion(int version)
		{
			if (version < 0) return false;

			return true;
		}
		#endregion

		#region Methods
		public override bool Equals(object obj)
		{
			// Because the types must match exactly, an instance of a derived type never equals a
			// plain AlgorithmID with the same numbers.
			if (obj == null || GetType() != obj.GetType()) return false;
			if (((AlgorithmID)obj).ID != ID) return false;
			if (((AlgorithmID)obj).Version != Version) return false;

			return true;
		}
		public override int GetHashCode()
		{
			// Example: ID 5 and version 2 give 5 | (2 << 12) = 5 | 8192 = 8197.
			return ID | (Version << 12);
		}
		public bool Initialized()
		{
			if (id < 0) return false;
			if (version < 0) return false;

			return true;
		}
		#endregion
	}
}
