using System;
using System.Diagnostics;
using System.IO;
using BelteVo.Properties;
using Veldetor.Secure.Store;
using Xunit;

namespace BelteVo.Tests
{
	public class ProgramTests
	{
		private static void InstallUtil(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "InstallUtil.exe " + arguments);
			start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
			start.UseShellExecute = false;
			using (Process process = Process.Start(start))
			{
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		[Fact]
		public void SettingsChooseTheKeyStore()
		{
			using (User user = new User())
			{
				user.Use();
				try
				{
					// A keys file left in the local folder moves to the roaming one.
					Directory.CreateDirectory(user.Local);
					File.WriteAllText(Path.Combine(user.Local, "keys"), "old");
					Assert.Equal(Path.Combine(user.Roaming, "keys"), Program.KeyStoreFileName);
					Assert.Equal("old", File.ReadAllText(Path.Combine(user.Roaming, "keys")));

					// A keys folder that does not exist is passed over.
					Settings.Default["KeysFolder"] = Path.Combine(user.Home, "missing");
					Assert.Equal(Path.Combine(user.Roaming, "keys"), Program.KeyStoreFileName);

					string folder = Directory.CreateDirectory(Path.Combine(user.Home, "keys")).FullName;
					Settings.Default["KeysFolder"] = folder;
					Settings.Default["KeysProtectionLevel"] = StoreProtectionScope.Machine;
					Program.KeyStore.Register("[requested]", 1234, null, null);

					// Machine protection uses the program's shared key, not the user's.
					string keys = Path.Combine(folder, "keys");
					Assert.Equal(new[] { 1234 }, new FileStore(keys, new byte[32]).RegisteredIDs);
					Assert.ThrowsAny<Exception>(() => new FileStore(keys, StoreProtectionScope.User));
				}
				finally
				{
					Settings.Default.Reload();
				}
			}
		}

		[Fact]
		public void UninstallRemovesTheKeyFolders()
		{
			using (User user = new User())
			{
				user.Use();
				foreach (string folder in new[] { user.Local, user.Roaming })
					File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder).FullName, "keys"), "");

				// As the uninstall runs it: installutil.exe (the stand-in in stubs/) on BelteVo.exe.
				InstallUtil("BelteVo.exe");
				Assert.True(File.Exists(Path.Combine(user.Roaming, "keys")));
				InstallUtil("/u BelteVo.exe");

				Assert.False(Directory.Exists(user.Local));
				Assert.False(Directory.Exists(user.Roaming));
			}
		}
	}
}
