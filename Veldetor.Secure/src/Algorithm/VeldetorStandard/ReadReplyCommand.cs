/*
 * Reads the replies section of a setup file into the request's key store. Add checks the list, the
 * private constructor checks the source and request, and ExecuteLogic then walks each reply in
 * file order. For each reply it reads the public RSA parameters; for a private reply it also
 * decrypts the private key, using a Rijndael key and IV that were themselves RSA-encrypted for the
 * store's setup key. Cryptographic errors propagate unchanged, and any other failure in the
 * reading loop becomes InvalidSourceException.
 */
using System;
using System.Security.Cryptography;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store.Manager;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	/// <summary>
	/// Reads a setup reply and registers each replied id with its keys in the request's store;
	/// a private key is opened with the store's setup key (ID -1).
	/// </summary>
	internal class ReadReplyCommand : Command {
		private SourceParameters source;
		private RequestParameters request;

		/// <summary>
		/// Private, so a command can only be built through Add, which validates the list before
		/// this constructor validates the source and request.
		/// </summary>
		private ReadReplyCommand(SourceParameters source, RequestParameters request) {
			if (!ReadHeaderCommand.ValidSource(source)) {
				throw new InvalidSourceException("source", source);
			}

			if (!WriteRequestCommand.ValidRequest(request)) {
				throw new InvalidRequestException("request", request);
			}

			this.source = source;
			this.request = request;
		}

		public static void Add(CommandList list, SourceParameters source, RequestParameters request) {
			if (!ReadHeaderCommand.ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new ReadReplyCommand(source, request));
			} catch (InvalidCommandException) {
				throw; // Re-throw.
			}
		}

		/// <summary>
		/// Only following siblings are searched, so iv must come after key and data after iv; a
		/// missing element throws, which ExecuteLogic reports as an invalid source.
		/// </summary>
		private byte[] ReadBase64Sibling(string name) {
			if (!source.Reader.ReadToNextSibling(name)) {
				throw new Exception();
			}

			return Convert.FromBase64String(source.Reader.ReadString());
		}

		public override void ExecuteLogic() {
			if (!source.Valid()) {
				throw new InvalidSourceException("source", source);
			}

			// FindPrivateInfo(-1) below reads the setup key from this store, so the store must
			// already hold it before the reply is accepted.
			RSAStoreManager requestStore = new RSAStoreManager(request.Store);

			try {
				// <replies>
				// <reply id="userID" name="userName" private="bool">
				// <info length="X">base64RSAParams</info>
				// <private><key/><iv/><data/></private>
				// </reply>
				// </replies>
				if (!source.OpenXmlSection("replies")) {
					throw new Exception();
				}

				while (source.Reader.ReadToFollowing("reply")) {
					int id = Convert.ToInt32(source.Reader.GetAttribute("id"));
					string name = source.Reader.GetAttribute("name");
					bool privateFlag = Convert.ToBoolean(source.Reader.GetAttribute("private"));

					// ReadInfo moves forward to the next info element and rejects it when its
					// length attribute differs from the decoded byte count.
					RSAParameters publicParams = ReadRequestCommand.ReadInfo(source.Reader);
					object privateInfo = null;

					if (privateFlag) {
						if (!source.Reader.ReadToNextSibling("private")) {
							throw new Exception();
						}

						if (!source.Reader.ReadToDescendant("key")) {
							throw new Exception();
						}

						byte[] encryptedKey = Convert.FromBase64String(source.Reader.ReadString());
						byte[] encryptedIV = ReadBase64Sibling("iv");
						byte[] encryptedPrivate = ReadBase64Sibling("data");

						RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
						RSA.ImportParameters(requestStore.FindPrivateInfo(-1));

						RijndaelManaged rijndael = new RijndaelManaged();
						// The false argument decrypts with PKCS#1 v1.5 padding, not OAEP, so the
						// sender must encrypt the key and IV the same way.
						ICryptoTransform decryptor = rijndael.CreateDecryptor(RSA.Decrypt(encryptedKey, false), RSA.Decrypt(encryptedIV, false));
						RSA.Clear();

						byte[] serialPrivate = decryptor.TransformFinalBlock(encryptedPrivate, 0, encryptedPrivate.Length);
						privateInfo = (RSAWrapper)VeldetorStandard.Deserialize(serialPrivate);
					}

					// An empty request accepts every replied id, otherwise only the selected ones.
					if (request.SelectedPrincipals.Length == 0 || request.Selected(id)) {
						request.Store.Register(name, id, RSAStoreManager.Wrap(publicParams), privateInfo);
					}
				}
			} catch (CryptographicException) {
				// Caught before the general case so that a wrong setup key surfaces as a
				// cryptographic error rather than a malformed source.
				throw; // Re-throw. RSA, Rijndael
			} catch (Exception) {
				throw new InvalidSourceException("source", source);
			}
		} // ExecuteLogic()

		public override bool CanExecute() {
			if (!source.Valid()) {
				return false;
			}

			return true;
		} // CanExecute()
	} // class ReadReplyCommand
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
