using System;
using System.Collections.Generic;

namespace Veldetor.Secure
{
	/// <summary>The exception that is thrown when the key information of some IDs is missing or unusable.</summary>
	/// <remarks>The IDs are collected with <see cref="Add"/>, so one exception can name all of them.</remarks>
	public class InformationException : Exception
	{
		private List<int> missingIDs = new List<int>();

		/// <summary>InformationException</summary>
		public InformationException()
			: base("The key information of the given IDs is missing.") {}

		public override string Message
		{
			get { return base.Message + " (" + String.Join(", ", missingIDs) + ")"; }
		}
		/// <summary>The IDs whose key information is missing or unusable.</summary>
		public int[] MissingIDs { get { return missingIDs.ToArray(); } }

		public void Add(int ID)
		{
			if (!missingIDs.Contains(ID)) missingIDs.Add(ID);
		}
	}
}
