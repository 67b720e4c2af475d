using System.Diagnostics;
using System.IO;
using Veldetor.Core;
using Veldetor.Core.Bootstrap;

namespace VeldetorHost
{
	/// <summary>
	/// The database starter of the example. Its "database" is the folder of the database section
	/// (beside the program when relative), where SecurityFile keeps the users and roles; a folder
	/// that cannot be made stops the start.
	/// </summary>
	public class DatabaseStarter : IStartup
	{
		/// <summary>
		/// The data folder, set once the database has started.
		/// </summary>
		public static string Folder { get; private set; }

		public void Startup(IBootstrapper boot)
		{
			string folder;
			if (!TelraraApp.Config.DatabaseSettings.TryGetValue("folder", out folder))
				folder = "data";
			folder = Path.Combine(Path.GetDirectoryName(typeof(DatabaseStarter).Assembly.Location), folder);
			Directory.CreateDirectory(folder);
			Folder = folder;
			Trace.WriteLine("Database folder: " + folder);
		}
	}
}
