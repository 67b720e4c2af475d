using System;
using System.Diagnostics;
using System.Windows.Forms;
using Veldetor.Core.Bootstrap;

namespace VeldetorHost
{
	/// <summary>
	/// The host's part of a Veldetor application: Main hands the start to Startup.Run, which reads
	/// App.config (or the file of /config:), starts the log, the database starter, the login and the
	/// boot classes, then opens the main form.
	/// </summary>
	class Program : IBootstrapper
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Startup.Run(new Program(), args);
		}

		#region IBootstrapper Members

		/// <summary>
		/// The example has no splash form: the feedback of the start goes to the log.
		/// </summary>
		public void KillSplashForm()
		{
		}

		public void GiveUserFeedBack(string message)
		{
			Trace.WriteLine(message);
		}

		public void Abort(string title, string msgShort, string msgDetail)
		{
			MessageBox.Show(msgShort + "\n\n" + msgDetail, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
			Environment.Exit(1);
		}

		#endregion
	}
}
