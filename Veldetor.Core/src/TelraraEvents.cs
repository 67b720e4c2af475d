namespace Veldetor.Core
{
	/// <summary>
	/// Delegates to the Veldetor Framework events in the class TelraraApp.
	/// </summary>
	public delegate void TelraraEventHandler(object sender, TelraraEventArgs e);

	/// <summary>
	/// The Veldetor Framework events, handed out by TelraraApp.Events. Startup raises SystemClosing
	/// before logging stops; the console raises RunDiagnosticChecks on its diagnostics timer.
	/// </summary>
	public class TelraraEvents
	{
		public event TelraraEventHandler SystemClosing;
		public event TelraraEventHandler RunDiagnosticChecks;

		internal TelraraEvents()
		{
		}

		public void RaiseSystemClosing(TelraraEventArgs e)
		{
			TelraraEventHandler handler = SystemClosing;
			if (handler != null)
				handler(this, e);
		}

		public void RaiseRunDiagnosticChecks(TelraraEventArgs e)
		{
			TelraraEventHandler handler = RunDiagnosticChecks;
			if (handler != null)
				handler(this, e);
		}
	}
}
