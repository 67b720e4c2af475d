using System;
using System.IO;
using System.IO.Compression;
using Veldetor.Secure.Archive.Encryption;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Setup.Server;
using Veldetor.Secure.Store;

namespace SecureVendor
{
	/// <summary>The vendor's side: answers BelteVo's key requests and encrypts files for customers.</summary>
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 4 && args[0] == "reply")
			{
				// The reply carries the requested IDs' keys from the vendor's store.
				new ServerController(new FileStore(args[3])).Reply(new SourceParameters(args[1]), new TargetParameters(File.Create(args[2])));
				return 0;
			}

			if (args.Length >= 5 && args[0] == "encrypt")
			{
				AddressParameters address = new AddressParameters();
				for (int i = 4; i < args.Length; i++) address.Select(Convert.ToInt32(args[i]));

				// The archive is written into the one entry of the .asfzip container.
				using (ZipArchive zip = ZipFile.Open(args[2], ZipArchiveMode.Create))
				{
					ZipArchiveEntry entry = zip.CreateEntry(Path.GetFileNameWithoutExtension(args[2]) + ".xml");
					new EncryptionController(new FileStore(args[3])).Encrypt(new SourceParameters(args[1]), new TargetParameters(entry.Open()), address);
				}
				return 0;
			}

			Console.WriteLine("Usage:");
			Console.WriteLine("  SecureVendor reply <request file> <reply file> <store file>");
			Console.WriteLine("  SecureVendor encrypt <input file> <output .asfzip> <store file> <id> [<id>...]");
			return 1;
		}
	}
}
