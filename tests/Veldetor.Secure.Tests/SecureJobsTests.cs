/*
 * Tests key stores and the jobs built on them. An archive is encrypted for chosen principal IDs
 * and decrypted by any store that holds one recipient's private key. In the client/server setup
 * exchange, the client writes a request, the server replies with keys and the client accepts them.
 * The helpers wrap each controller call in memory streams and return bytes, so tests chain
 * Request, Reply and Accept, or Encrypt and Decrypt. Most stores are MemoryStores filled through
 * RSAStoreManager; FileStore persistence is checked under each protection mode in a temporary
 * directory that Dispose removes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Veldetor.Secure;
using Veldetor.Secure.Archive.Decryption;
using Veldetor.Secure.Archive.Encryption;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Setup.Client;
using Veldetor.Secure.Setup.Server;
using Veldetor.Secure.Store;
using Veldetor.Secure.Store.Manager;
using Xunit;

namespace Veldetor.Secure.Tests
{
	public class SecureJobsTests : IDisposable
	{
		/// <summary>
		/// This is the RSA key size for server and setup keys made by the helpers; the last test
		/// shows that 100 is rejected.
		/// </summary>
		private const int KeySize = 512;
		private static readonly byte[] Payload = Encoding.UTF8.GetBytes("Veldetor payload, longer than one Rijndael block.");

		/// <summary>
		/// Each test instance gets its own directory.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "secure-tests-" + Guid.NewGuid().ToString("N"));

		public SecureJobsTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		private string PathOf(string name)
		{
			return Path.Combine(_dir, name);
		}

		/// <summary>
		/// Every selected ID must have public info in the store, or encryption throws
		/// InformationException listing the missing IDs.
		/// </summary>
		private static byte[] Encrypt(IStore store, params int[] ids)
		{
			AddressParameters address = new AddressParameters();
			foreach (int id in ids) address.Select(id);
			MemoryStream archive = new MemoryStream();
			new EncryptionController(store).Encrypt(new SourceParameters(new MemoryStream(Payload)), new TargetParameters(archive), address);
			return archive.ToArray();
		}

		/// <summary>
		/// Decryption succeeds only if the store holds the private key of one of the archive's
		/// recipients.
		/// </summary>
		private static byte[] Decrypt(IStore store, SourceParameters source)
		{
			MemoryStream plain = new MemoryStream();
			new DecryptionController(store).Decrypt(source, new TargetParameters(plain));
			return plain.ToArray();
		}

		/// <summary>
		/// The true flag asks for the private key, which shows as private="True" in both the
		/// request and the reply.
		/// </summary>
		private static byte[] Request(IStore client, int id)
		{
			RequestParameters request = new RequestParameters();
			request.Select(id, true);
			MemoryStream requestFile = new MemoryStream();
			new ClientController(client).Request(new TargetParameters(requestFile), request);
			return requestFile.ToArray();
		}

		/// <summary>
		/// This helper reads the request and replies in one call.
		/// </summary>
		private static byte[] Reply(IStore server, byte[] requestFile)
		{
			MemoryStream replyFile = new MemoryStream();
			new ServerController(server).Reply(new SourceParameters(new MemoryStream(requestFile)), new TargetParameters(replyFile));
			return replyFile.ToArray();
		}

		/// <summary>
		/// The key pair registered as "[setup]" under ID -1 is the one the server's reply is
		/// encrypted for.
		/// </summary>
		private static MemoryStore ClientWithSetupKey()
		{
			MemoryStore client = new MemoryStore();
			new RSAStoreManager(client, KeySize).Register("[setup]", -1);
			return client;
		}

		/// <summary>
		/// A new manager is made for each ID, and each registers a key pair named "Customer
		/// &lt;id&gt;".
		/// </summary>
		private static MemoryStore ServerWith(params int[] ids)
		{
			MemoryStore server = new MemoryStore();
			foreach (int id in ids) new RSAStoreManager(server, KeySize).Register("Customer " + id, id);
			return server;
		}

		/// <summary>
		/// The exact runtime type name is compared, so a subclass with another name fails. The null
		/// check makes a missing exception fail first.
		/// </summary>
		private static void AssertThrowsNamed(string exceptionName, Action action)
		{
			Exception e = Record.Exception(action);
			Assert.NotNull(e);
			Assert.Equal(exceptionName, e.GetType().Name);
		}

		[Fact]
		public void FileStore_KeepsPrincipalsAcrossReloadInEachScope_AndDoesNotOpenWithWrongScopeOrKey()
		{
			byte[] key = new byte[32];
			byte[] otherKey = new byte[32];
			otherKey[0] = 1;
			// The three modes are user scope, explicit key and no protection. wrongReaders pairs
			// each one by index with a mismatch: none, otherKey and user scope.
			Func<string, IStore>[] scopes =
			{
				f => new FileStore(f, StoreProtectionScope.User),
				f => new FileStore(f, key),
				f => new FileStore(f),
			};
			Func<string, IStore>[] wrongReaders =
			{
				f => new FileStore(f),
				f => new FileStore(f, otherKey),
				f => new FileStore(f, StoreProtectionScope.User),
			};

			for (int i = 0; i < scopes.Length; i++)
			{
				string file = PathOf("keys" + i);
				IStore store = scopes[i](file);
				// The first entry gets an explicit ID; the second call passes none, so the store
				// assigns one and returns it, with null infos.
				store.Register("one", 1000, "public", "private");
				int second = store.Register("two", null, null);

				IStore reloaded = scopes[i](file);
				// The reload shows both IDs in registration order and proves the data reached the
				// file.
				Assert.Equal(new[] { 1000, second }, reloaded.RegisteredIDs);
				Assert.Equal("one", reloaded.FindName(1000));
				Assert.Equal("private", reloaded.FindPrivateInfo(1000));
				Assert.False(reloaded.HasPublicInfo(second));
				// Unregister returns true once and false when the ID is already gone. The removal
				// is persisted, as the next fresh reload shows.
				Assert.True(reloaded.Unregister(second));
				Assert.False(reloaded.Unregister(second));
				Assert.Equal(new[] { 1000 }, scopes[i](file).RegisteredIDs);

				// A wrong scope or key does not open the store, and so cannot overwrite it.
				Assert.ThrowsAny<Exception>(() => wrongReaders[i](file));
				// The failed open left the file readable with the right scope or key.
				Assert.Equal(new[] { 1000 }, scopes[i](file).RegisteredIDs);
			}
		}

		[Fact]
		public void Archive_DecryptsForWhicheverRecipientTheStoreHolds()
		{
			MemoryStore vendor = ServerWith(1001, 1002);
			byte[] archive = Encrypt(vendor, 1001, 1002);

			MemoryStore customer = new MemoryStore();
			// The customer holds only 1002's keys, yet decrypts the archive because it was
			// addressed to both IDs.
			customer.Register("Customer 1002", 1002, vendor.FindPublicInfo(1002), vendor.FindPrivateInfo(1002));

			Assert.Equal(Payload, Decrypt(customer, new SourceParameters(new MemoryStream(archive))));

			// Only the unknown ID 4711 is reported; 1001 exists and is not listed.
			InformationException missing = Assert.Throws<InformationException>(() => Encrypt(vendor, 1001, 4711));
			Assert.Equal(new[] { 4711 }, missing.MissingIDs);
			// An empty store holds no recipient's private key.
			Assert.Throws<PrivateKeyNotFoundException>(() => Decrypt(new MemoryStore(), new SourceParameters(new MemoryStream(archive))));
		}

		[Fact]
		public void Archive_InAsfzipContainer_OpensThroughZippedSourceParameters()
		{
			MemoryStore vendor = ServerWith(1001);
			byte[] archive = Encrypt(vendor, 1001);

			MemoryStream container = new MemoryStream();
			// leaveOpen keeps the container usable after the zip is disposed. Disposing the zip
			// finishes writing it, and Position is reset before it is read.
			using (ZipArchive zip = new ZipArchive(container, ZipArchiveMode.Create, true))
			using (Stream entry = zip.CreateEntry("archive.xml").Open())
				entry.Write(archive, 0, archive.Length);
			container.Position = 0;

			Assert.Equal(Payload, Decrypt(vendor, new ZippedSourceParameters(container)));
		}

		[Fact]
		public void ClientRequest_WritesRequestAndRegistersSetupAndRequestedIDs()
		{
			// No [setup] key yet, so the request makes the default (2048-bit) one.
			FileStore client = new FileStore(PathOf("client"), StoreProtectionScope.None);

			// The request is written through a FileStore, so the reload below reads its changes
			// from disk.
			string request = Encoding.UTF8.GetString(Request(client, 1001));

			Assert.Contains("type=\"SetupRequest\"", request);
			Assert.Contains("<request id=\"1001\" private=\"True\"><info length=", request);
			FileStore reloaded = new FileStore(PathOf("client"), StoreProtectionScope.None);
			// The setup key was made under -1, and 1001 is recorded as "[requested]" with no
			// private info until a reply is accepted.
			Assert.Equal(new[] { -1, 1001 }, reloaded.RegisteredIDs);
			Assert.True(reloaded.HasPrivateInfo(-1));
			Assert.Equal("[requested]", reloaded.FindName(1001));
			Assert.False(reloaded.HasPrivateInfo(1001));
		}

		[Fact]
		public void Server_ReadsRequestAndReplies_InTwoStepsOrOne()
		{
			MemoryStore server = ServerWith(1001);
			byte[] request = Request(ClientWithSetupKey(), 1001);

			ReplyParameters reply = new ReplyParameters();
			ServerController controller = new ServerController(server);
			// Read fills ReplyParameters from the request without writing anything.
			controller.Read(new SourceParameters(new MemoryStream(request)), reply);
			Assert.Equal(new[] { 1001 }, reply.SelectedPrincipals);
			Assert.True(reply.PrivateFlag(1001));

			MemoryStream twoSteps = new MemoryStream();
			// Replying in two steps from the filled parameters and in one step from the raw
			// request must both produce the same reply content.
			controller.Reply(new TargetParameters(twoSteps), reply);
			string oneStep = Encoding.UTF8.GetString(Reply(server, request));

			foreach (string replyFile in new[] { Encoding.UTF8.GetString(twoSteps.ToArray()), oneStep })
			{
				Assert.Contains("type=\"SetupReply\"", replyFile);
				Assert.Contains("<reply id=\"1001\" name=\"Customer 1001\" private=\"True\">", replyFile);
				Assert.Contains("<private><key>", replyFile);
			}

			// A request for an ID the server does not hold ends in InformationException naming it.
			InformationException missing = Assert.Throws<InformationException>(() => Reply(server, Request(ClientWithSetupKey(), 4711)));
			Assert.Equal(new[] { 4711 }, missing.MissingIDs);
		}

		[Fact]
		public void ClientAccept_ImportsKeys_SoServerArchivesDecryptOnClient()
		{
			MemoryStore server = ServerWith(1001);
			MemoryStore client = ClientWithSetupKey();
			byte[] replyFile = Reply(server, Request(client, 1001));

			// Accept imports 1001's name and keys; the private key is opened with the client's
			// setup key.
			new ClientController(client).Accept(new SourceParameters(new MemoryStream(replyFile)));

			Assert.Equal("Customer 1001", client.FindName(1001));
			Assert.True(client.HasPublicInfo(1001));
			Assert.True(client.HasPrivateInfo(1001));
			// An archive the server encrypts for 1001 now decrypts on the client.
			Assert.Equal(Payload, Decrypt(client, new SourceParameters(new MemoryStream(Encrypt(server, 1001)))));

			// A client whose setup key the reply was not made for cannot open the private key.
			Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(
				() => new ClientController(ClientWithSetupKey()).Accept(new SourceParameters(new MemoryStream(replyFile))));
		}

		[Fact]
		public void ErrorPaths_WrongFileKind_UnknownAlgorithm_IllegalKeySize()
		{
			MemoryStore server = ServerWith(1001);
			byte[] replyFile = Reply(server, Request(ClientWithSetupKey(), 1001));
			byte[] archive = Encrypt(server, 1001);
			byte[] unknownAlgorithm = Encoding.UTF8.GetBytes(
				"<secure-file type=\"Archive\"><header><algorithm id=\"99\" version=\"1\" /></header></secure-file>");

			// A reply file given to Read, and an archive given to Accept, are both the wrong kind
			// of file.
			AssertThrowsNamed("InvalidSourceException",
				() => new ServerController(server).Read(new SourceParameters(new MemoryStream(replyFile)), new ReplyParameters()));
			AssertThrowsNamed("InvalidSourceException",
				() => new ClientController(server).Accept(new SourceParameters(new MemoryStream(archive))));
			// Algorithm id 99 is not known, so decryption fails at the header.
			AssertThrowsNamed("InvalidAlgorithmIDException",
				() => Decrypt(server, new SourceParameters(new MemoryStream(unknownAlgorithm))));
			// The key size is rejected in the manager's constructor.
			AssertThrowsNamed("InvalidKeySizeException", () => new RSAStoreManager(server, 100));
		}
	}
}
