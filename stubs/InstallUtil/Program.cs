// Stand-in for the .NET Framework's installutil.exe: runs the RunInstaller(true) classes of an
// assembly, Install and Commit, or with /u Uninstall. Mono's own installutil.exe calls
// Installer.Install for /u too, so an Uninstall override never runs there.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace InstallUtil
{
	static class Program
	{
		static int Main(string[] args)
		{
			bool uninstall = args.Length == 2 && args[0].ToLowerInvariant() == "/u";
			if (args.Length != (uninstall ? 2 : 1))
			{
				Console.WriteLine("Usage: InstallUtil [/u] <assembly>");
				return 1;
			}

			foreach (Type type in Assembly.LoadFrom(args[args.Length - 1]).GetTypes())
			{
				RunInstallerAttribute run = (RunInstallerAttribute) Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
				if (run == null || !run.RunInstaller)
					continue;

				Console.WriteLine("{0}: {1}", uninstall ? "Uninstall" : "Install", type.FullName);
				using (Installer installer = (Installer) Activator.CreateInstance(type))
				{
					IDictionary state = new Hashtable();
					installer.Context = new InstallContext();
					if (uninstall)
						installer.Uninstall(state);
					else
					{
						installer.Install(state);
						installer.Commit(state);
					}
				}
			}
			return 0;
		}
	}
}
