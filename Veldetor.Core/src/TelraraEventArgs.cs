using System;

namespace Veldetor.Core
{
	/// <summary>
	/// Arguments of the Veldetor Framework events: the object the event is about, or null for
	/// Empty.
	/// </summary>
	public class TelraraEventArgs : EventArgs
	{
		public static new readonly TelraraEventArgs Empty = new TelraraEventArgs(null);

		private object _value;

		public TelraraEventArgs(object value)
		{
			_value = value;
		}

		public object Value
		{
			get { return _value; }
		}
	}
}
