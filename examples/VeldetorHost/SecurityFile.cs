using System.IO;
using Veldetor.Core.Security;

namespace VeldetorHost
{
	/// <summary>
	/// Keeps the users and roles (the bytes TelraraSecurity makes) in security.dat of the data folder;
	/// no file means no users yet.
	/// </summary>
	public class SecurityFile : ISecurityPersist
	{
		static string FileName
		{
			get { return Path.Combine(DatabaseStarter.Folder, "security.dat"); }
		}

		public byte[] ReadSecurityData()
		{
			return File.Exists(FileName) ? File.ReadAllBytes(FileName) : null;
		}

		public void WriteSecurityData(byte[] data)
		{
			File.WriteAllBytes(FileName, data);
		}
	}
}
