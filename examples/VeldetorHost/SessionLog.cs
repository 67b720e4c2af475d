using System.Diagnostics;
using Veldetor.Core;
using Veldetor.Core.Bootstrap;

namespace VeldetorHost
{
	/// <summary>
	/// The boot class of the example: writes who logged in to the log, and the end of the session
	/// when the system closes.
	/// </summary>
	public class SessionLog : IStartup
	{
		public void Startup(IBootstrapper boot)
		{
			string user = TelraraApp.Secure.CurrentUser.Name;
			Trace.WriteLine("Session started: " + user + (TelraraApp.Secure.IsAdministrator ? " (administrator)" : ""));
			TelraraApp.Events.SystemClosing += delegate { Trace.WriteLine("Session ended: " + user); };
		}
	}
}
