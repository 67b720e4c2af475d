namespace Veldetor.Core
{
	/// <summary>
	/// Delegates to the Veldetor Framework events in the class TelraraApp.
	/// </summary>
	public delegate void TelraraEventHandler(object sender, TelraraEventArgs e);
}
