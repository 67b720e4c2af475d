using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Veldetor.Core.Security.Cryptography;
using Xunit;

namespace BelteVo.Tests
{
	public class ActivatedUser : User
	{
		public ActivatedUser()
		{
			Activate(1234);
		}
	}

	public class ArchiveTests : IClassFixture<ActivatedUser>
	{
		private readonly ActivatedUser _user;
		private readonly string _dir;

		public ArchiveTests(ActivatedUser user)
		{
			_user = user;
			_dir = Directory.CreateDirectory(Path.Combine(user.Home, Guid.NewGuid().ToString("N"))).FullName;
		}

		/// <summary>
		/// The same files (one in a folder that has an entry of its own) as a .zip, a .veldetor (the
		/// zip written through CryptedStream) and an .asfzip the vendor made for the user's ID.
		/// </summary>
		private string[] Archives()
		{
			byte[] zip = User.Zip("letter.txt", "Dear customer", "docs/", "", "docs/notes.txt", "Some notes");
			string plain = Path.Combine(_dir, "plain.zip");
			File.WriteAllBytes(plain, zip);
			string old = Path.Combine(_dir, "old.veldetor");
			using (CryptedStream cs = new CryptedStream(File.Create(old), FileAccess.Write))
				cs.Write(zip, 0, zip.Length);
			string sent = Path.Combine(_dir, "sent.asfzip");
			File.WriteAllBytes(sent, _user.AsfZip(zip, 1234));
			return new[] { plain, old, sent };
		}

		[Fact]
		public void WindowOpensListsAndSavesEachKind()
		{
			string[] archives = Archives();
			_user.Start(new string[0], form =>
			{
				Form1 window = Assert.IsType<Form1>(form);
				ListView list = User.Get<ListView>(window, "_filesListView");
				foreach (string archive in archives)
				{
					window.OpenArchive(archive);
					Assert.Equal(new[] { "letter.txt 13", "docs/notes.txt 10" }, list.Items.Cast<ListViewItem>().Select(item => item.Text + " " + item.SubItems[1].Text));

					string folder = Path.Combine(_dir, Path.GetFileName(archive) + "-all");
					window.SaveAll(folder);
					Assert.Equal("Some notes", File.ReadAllText(Path.Combine(folder, "docs", "notes.txt")));

					list.Items[0].Selected = true;
					window.SaveAs(folder + ".txt");
					Assert.Equal("Dear customer", File.ReadAllText(folder + ".txt"));
				}

				// An archive for another customer does not open; the window keeps what it shows.
				string other = Path.Combine(_dir, "other.asfzip");
				File.WriteAllBytes(other, _user.AsfZip(User.Zip("x.txt", "x"), 4321));
				window.OpenArchive(other);
				Assert.Contains("could not be opened", _user.Messages.Last());
				Assert.Equal(2, list.Items.Count);
				window.Close();
			});
		}

		[Fact]
		public void CommandLineExtractsWithoutWindow()
		{
			string[] archives = Archives();
			// A file of another kind is passed over.
			string text = Path.Combine(_dir, "readme.txt");
			_user.Start(new[] { "/extractto", text }.Concat(archives).ToArray());
			foreach (string archive in archives)
				Assert.Equal("Dear customer", File.ReadAllText(Path.Combine(_dir, Path.GetFileNameWithoutExtension(archive), "letter.txt")));

			_user.Start(new[] { "/EXTRACTHERE", text, archives[2] });
			Assert.Equal("Some notes", File.ReadAllText(Path.Combine(_dir, "docs", "notes.txt")));

			// An entry resolving outside the target folder stops the extraction.
			string escaping = Path.Combine(_dir, "escaping.zip");
			File.WriteAllBytes(escaping, User.Zip("../outside.txt", "x"));
			Assert.Throws<IOException>(() => _user.Start(new[] { "/extractto", escaping }));
			Assert.False(File.Exists(Path.Combine(_dir, "outside.txt")));
		}

		[Fact]
		public void TemporaryFilesAreGoneWhenTheProgramEnds()
		{
			string[] archives = Archives();
			List<string> temporary = null;
			_user.Start(new string[0], form =>
			{
				((Form1)form).OpenArchive(archives[1]);
				((Form1)form).OpenArchive(archives[2]);
				temporary = new List<string>((List<string>)typeof(Program).GetField("_temporaryFiles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
				Assert.All(temporary, name => Assert.True(File.Exists(name) || Directory.Exists(name)));
				form.Close();
			});

			// The decrypted copy of the .veldetor and the unpacked folder of each archive.
			Assert.Equal(3, temporary.Count);
			Assert.All(temporary, name => Assert.False(File.Exists(name) || Directory.Exists(name)));
		}
	}
}
