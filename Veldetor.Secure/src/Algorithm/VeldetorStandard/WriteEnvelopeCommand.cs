/*
 * Writes the envelope section of an archive: for each selected recipient, the session key and IV
 * encrypted with that recipient's RSA public key from the address store. Add checks the target
 * (valid and extended), the session and the address (extended), then queues the command. The
 * session must be initialized when ExecuteLogic runs. Recipient IDs whose public key cannot be
 * found are collected in one InformationException, which is thrown after the loop so that all
 * missing IDs are reported together.
 */
using System;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store.Manager;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	internal class WriteEnvelopeCommand : Command {
		private TargetParameters target;
		private SessionParameters session;
		private AddressParameters address;

		private WriteEnvelopeCommand(TargetParameters target, SessionParameters session, AddressParameters address) {
			if (!ValidTarget(target)) {
				throw new InvalidTargetException("target", target);
			}

			if (!ValidSession(session)) {
				throw new InvalidSessionException("session", session);
			}

			if (!ValidAddress(address)) {
				throw new InvalidAddressException("address", address);
			}

			this.target = target;
			this.session = session;
			this.address = address;
		}

		public static void Add(CommandList list, TargetParameters target, SessionParameters session, AddressParameters address) {
			if (!ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new WriteEnvelopeCommand(target, session, address));
			} catch (Exception) {
				throw; // Re-throw.
			}
		}

		public static bool ValidList(CommandList list) {
			if (list == null) {
				return false;
			}

			return true;
		}

		public static bool ValidTarget(TargetParameters target) {
			if (target == null) {
				return false;
			}

			if (!target.Valid()) {
				return false;
			}

			if (!target.Extended()) {
				return false;
			}

			return true;
		}

		public static bool ValidSession(SessionParameters session) {
			if (session == null) {
				return false;
			}

			return true;
		} // ValidSession()

		public static bool ValidAddress(AddressParameters address) {
			if (address == null) {
				return false;
			}

			if (!address.Extended()) {
				return false;
			}

			return true;
		} // ValidAddress()

		public override void ExecuteLogic() {
			if (!target.Valid()) {
				throw new InvalidTargetException("target", target);
			}
			
			if (!session.Initialized()) {
				throw new InvalidSessionException("sesion", session);
			}

			// The manager wraps the address store and serves the name and public key lookups
			// below.
			RSAStoreManager addressStore = new RSAStoreManager(address.Store);

			try {
				// <envelope>
				// <recipient id="recipient.ID" name="recipient.Name">
				// <key>base64RSAEncryptedSessionKey</key>
				// <iv>base64RSAEncryptedSessionIV</iv>
				// </recipient>
				// </envelope>
				target.StartXmlSection("envelope");

				// Used if a principal is missing.
				InformationException missingID = new InformationException();

				// Example: with selected IDs 3, 7 and 9 and no key for 7, recipient 3 gets key and
				// iv elements, while 7 and 9 get only their recipient element, because the check
				// below counts every ID found missing so far; the exception then lists 7.
				foreach (int id in address.SelectedPrincipals) {
					target.Writer.WriteStartElement("recipient");
					target.Writer.WriteAttributeString("id", id.ToString());
					target.Writer.WriteAttributeString("name", addressStore.FindName(id));

					System.Security.Cryptography.RSACryptoServiceProvider RSA = new System.Security.Cryptography.RSACryptoServiceProvider();

					try {
						RSA.ImportParameters(addressStore.FindPublicInfo(id));
					} catch (Store.UnregisteredIDException) {
						missingID.Add(id);
					} catch (InformationException) {
						missingID.Add(id);
					}

					if (missingID.MissingIDs.Length == 0) {
						// The false argument selects PKCS#1 v1.5 padding rather than OAEP; the key
						// and the IV are encrypted separately.
						byte[] encryptedKey = RSA.Encrypt(session.Key, false);
						byte[] encryptedIV = RSA.Encrypt(session.IV, false);
						RSA.Clear();

						target.Writer.WriteStartElement("key");
						target.Writer.WriteBase64(encryptedKey, 0, encryptedKey.Length);
						target.Writer.WriteEndElement();

						target.Writer.WriteStartElement("iv");
						target.Writer.WriteBase64(encryptedIV, 0, encryptedIV.Length);
						target.Writer.WriteEndElement();
					}

					target.Writer.WriteEndElement(); // </recipient>

					target.Writer.Flush();
				} // foreach(int id in address.SelectedPrincipals)

				// The collected IDs are thrown only after every recipient element has been
				// written.
				if (missingID.MissingIDs.Length > 0) {
					throw missingID;
				}
				
				target.CloseXmlSection(); // </envelope>

				target.Writer.Flush();
			} catch (System.Security.Cryptography.CryptographicException) {
				// RSA errors and InformationException keep their type; any other exception is
				// wrapped as InvalidTargetException.
				throw; // Re-throw. RSA
			} catch (InformationException) {
				throw; // Re-throw
			} catch (Exception) {
				throw new InvalidTargetException("target", target);
			}
		} // ExecuteLogic()

		public override bool CanExecute() {
			if (!target.Valid()) {
				return false;
			}

			if (!session.Initialized()) {
				return false;
			}

			return true;
		} // CanExecute()
	} // class WriteEnvelopeCommand
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
