using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Veldetor.Secure.Archive.Encryption;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Setup.Server;
using Veldetor.Secure.Store;
using Veldetor.Secure.Store.Manager;
using Xunit;

// Program keeps its key store and temporary files in static fields: one start at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelteVo.Tests
{
	/// <summary>
	/// A user of BelteVo with a home folder of their own. Start runs Program.Main as a start of the
	/// program does and answers the windows it opens; the vendor side answers with its controllers,
	/// as the SecureVendor example does.
	/// </summary>
	public class User : IDisposable
	{
		private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

		public readonly string Home = Path.Combine(Path.GetTempPath(), "BelteVo.Tests-" + Guid.NewGuid().ToString("N"));
		public readonly List<string> Messages = new List<string>();
		private readonly FileStore _vendor;

		public User()
		{
			Directory.CreateDirectory(Home);
			_vendor = new FileStore(Path.Combine(Home, "vendor.keys"));
		}

		public void Dispose()
		{
			Directory.Delete(Home, true);
		}

		public string Roaming { get { return Path.Combine(Home, "config", "Veldetor", "TelraraDecrypter"); } }
		public string Local { get { return Path.Combine(Home, "data", "Veldetor", "TelraraDecrypter"); } }
		public string Outbox { get { return Path.Combine(Home, "outbox"); } }
		public string RequestFile { get { return Path.Combine(Roaming, "KeyRequest.xml"); } }

		/// <summary>
		/// Points the program's folders (Mono reads them from the XDG variables) and the MAPI outbox
		/// at this home, and clears what a previous start left in Program's static fields.
		/// </summary>
		public void Use()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
			Environment.SetEnvironmentVariable("MAPI_OUTBOX", Outbox);
			typeof(Program).GetField("_keyStore", Hidden).SetValue(null, null);
			typeof(Program).GetField("firstActivation", Hidden).SetValue(null, false);
		}

		/// <summary>
		/// Runs Program.Main on a thread of its own, as a new process would (Application.Exit ends
		/// the message loops of its thread for good). Each window it opens goes to the next answer
		/// in turn; message boxes are noted in Messages and closed. A window without an answer
		/// fails the start.
		/// </summary>
		public void Start(string[] args, params Action<Form>[] answers)
		{
			Use();
			Queue<Action<Form>> pending = new Queue<Action<Form>>(answers);
			HashSet<Form> seen = new HashSet<Form>();
			Exception failure = null;
			Thread thread = new Thread(() =>
			{
				using (Timer timer = new Timer { Interval = 50 })
				{
					timer.Tick += delegate
					{
						foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
						{
							if (!form.Visible || !seen.Add(form)) continue;
							Action<Form> answer = form.GetType().Name == "MessageBoxForm" ? Note : pending.Count > 0 ? pending.Dequeue() : null;
							form.BeginInvoke((Action)delegate
							{
								try
								{
									if (answer == null) throw new InvalidOperationException("Unexpected window: " + form.Text);
									answer(form);
								}
								catch (Exception exc)
								{
									failure = failure ?? exc;
									form.Close();
								}
							});
						}
					};
					timer.Start();
					try
					{
						typeof(Program).GetMethod("Main", Hidden).Invoke(null, new object[] { args });
					}
					catch (TargetInvocationException exc)
					{
						failure = failure ?? exc.InnerException;
					}
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
			Assert.Empty(pending);
		}

		private void Note(Form box)
		{
			Messages.Add((string)box.GetType().GetField("msgbox_text", Hidden).GetValue(box));
			box.Close();
		}

		public static T Get<T>(Form form, string name)
		{
			return (T)form.GetType().GetField(name, Hidden).GetValue(form);
		}

		public static Action<Form> EnterPin(string pin)
		{
			return form =>
			{
				Get<TextBox>(Assert.IsType<AskPINdlg>(form), "_pinTextBox").Text = pin;
				Get<Button>(form, "_okButton").PerformClick();
			};
		}

		public static Action<Form> SelectReply(string fileName)
		{
			return form =>
			{
				Get<TextBox>(Assert.IsType<ReceiveResponseDlg>(form), "_fileTextBox").Text = fileName;
				Get<Button>(form, "_activateButton").PerformClick();
			};
		}

		/// <summary>
		/// The vendor registers the ID in its store and replies to this user's key request.
		/// </summary>
		public string VendorReply(int id)
		{
			Register(id);
			string reply = Path.Combine(Home, "reply.xml");
			new ServerController(_vendor).Reply(new SourceParameters(RequestFile), new TargetParameters(File.Create(reply)));
			return reply;
		}

		private void Register(int id)
		{
			if (!_vendor.Contains(id)) new RSAStoreManager(_vendor, 512).Register("customer", id);
		}

		/// <summary>
		/// The whole activation: PIN, the vendor's reply, and the first start of the main window.
		/// </summary>
		public void Activate(int id)
		{
			Start(new string[0], EnterPin(id.ToString()));
			Start(new string[0], SelectReply(VendorReply(id)), form => form.Close());
		}

		/// <summary>
		/// A zip of text files given as name, text, name, text…
		/// </summary>
		public static byte[] Zip(params string[] nameThenText)
		{
			MemoryStream ms = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create))
				for (int i = 0; i < nameThenText.Length; i += 2)
					using (StreamWriter writer = new StreamWriter(zip.CreateEntry(nameThenText[i]).Open()))
						writer.Write(nameThenText[i + 1]);
			return ms.ToArray();
		}

		/// <summary>
		/// What the vendor sends for the ID (registered in its store first): the archive encrypted
		/// for it in the .asfzip container.
		/// </summary>
		public byte[] AsfZip(byte[] content, int id)
		{
			Register(id);
			AddressParameters address = new AddressParameters();
			address.Select(id);
			MemoryStream archive = new MemoryStream();
			new EncryptionController(_vendor).Encrypt(new SourceParameters(new MemoryStream(content)), new TargetParameters(archive), address);
			MemoryStream ms = new MemoryStream();
			using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create))
				using (Stream entry = zip.CreateEntry("archive.xml").Open())
					entry.Write(archive.ToArray(), 0, archive.ToArray().Length);
			return ms.ToArray();
		}
	}
}
