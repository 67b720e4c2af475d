using System;
using System.Security.Cryptography;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store.Manager;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	/// <summary>
	/// Writes a setup reply carrying, for each selected id, its name and public key, and, where
	/// the request asked for it, its private key encrypted for the requester's setup key.
	/// </summary>
	internal class WriteReplyCommand : Command {
		private TargetParameters target;
		private ReplyParameters reply;

		private WriteReplyCommand(TargetParameters target, ReplyParameters reply) {
			if (!WriteRequestCommand.ValidTarget(target)) {
				throw new InvalidTargetException("target", target);
			}

			if (!WriteRequestCommand.ValidRequest(reply)) {
				throw new InvalidRequestException("reply", reply);
			}

			this.target = target;
			this.reply = reply;
		}

		public static void Add(CommandList list, TargetParameters target, ReplyParameters reply) {
			if (!WriteRequestCommand.ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new WriteReplyCommand(target, reply));
			} catch (InvalidCommandException) {
				throw; // Re-throw.
			}
		}

		private void WriteBase64Element(string name, byte[] data) {
			target.Writer.WriteStartElement(name);
			target.Writer.WriteBase64(data, 0, data.Length);
			target.Writer.WriteEndElement();
		}

		public override void ExecuteLogic() {
			if (!target.Valid()) {
				throw new InvalidTargetException("target", target);
			}

			// Names and keys are looked up in the reply's store, so every selected id should be
			// registered there with both keys.
			RSAStoreManager replyStore = new RSAStoreManager(reply.Store);

			try {
				// <replies>
				// <reply id="userID" name="userName" private="bool">
				// <info length="X">base64RSAParams</info>
				// <private>
				// <key>base64RSAEncryptedSessionKey</key>
				// <iv>base64RSAEncryptedSessionIV</iv>
				// <data>base64RijndaelEncryptedRSAWrapper</data>
				// </private>
				// </reply>
				// </replies>
				target.Writer.WriteStartElement("replies");

				// Used if a principal or its keys are missing.
				InformationException missingID = new InformationException();

				foreach (int id in reply.SelectedPrincipals) {
					string name;
					RSAParameters publicParams;
					RSAParameters privateParams = new RSAParameters();

					try {
						name = replyStore.FindName(id);
						publicParams = replyStore.FindPublicInfo(id);

						if (reply.PrivateFlag(id)) {
							privateParams = replyStore.FindPrivateInfo(id);
						}
					} catch (Store.UnregisteredIDException) {
						missingID.Add(id);
						continue;
					} catch (InformationException) {
						missingID.Add(id);
						continue;
					}

					target.Writer.WriteStartElement("reply");
					target.Writer.WriteAttributeString("id", id.ToString());
					target.Writer.WriteAttributeString("name", name);
					target.Writer.WriteAttributeString("private", reply.PrivateFlag(id).ToString());

					byte[] serialRSAParams = VeldetorStandard.Serialize(publicParams);

					target.Writer.WriteStartElement("info");
					target.Writer.WriteAttributeString("length", serialRSAParams.Length.ToString());
					target.Writer.WriteBase64(serialRSAParams, 0, serialRSAParams.Length);
					target.Writer.WriteEndElement();

					if (reply.PrivateFlag(id)) {
						// The private key is too long for RSA, so it is encrypted with a new
						// Rijndael session whose key and IV only the requester's setup key opens.
						RijndaelManaged rijndael = new RijndaelManaged();
						RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
						RSA.ImportParameters(reply.Parameters(id));

						byte[] serialPrivate = VeldetorStandard.Serialize(RSAStoreManager.Wrap(privateParams));
						byte[] encryptedPrivate = rijndael.CreateEncryptor().TransformFinalBlock(serialPrivate, 0, serialPrivate.Length);

						target.Writer.WriteStartElement("private");
						WriteBase64Element("key", RSA.Encrypt(rijndael.Key, false));
						WriteBase64Element("iv", RSA.Encrypt(rijndael.IV, false));
						WriteBase64Element("data", encryptedPrivate);
						target.Writer.WriteEndElement(); // </private>

						RSA.Clear();
					}

					target.Writer.WriteEndElement(); // </reply>

					target.Writer.Flush();
				} // foreach(int id in reply.SelectedPrincipals)

				if (missingID.MissingIDs.Length > 0) {
					throw missingID;
				}

				target.Writer.WriteEndElement(); // </replies>

				target.Writer.Flush();
			} catch (CryptographicException) {
				throw; // Re-throw. RSA
			} catch (InformationException) {
				throw; // Re-throw.
			} catch (Exception) {
				throw new InvalidTargetException("target", target);
			}
		} // ExecuteLogic()

		public override bool CanExecute() {
			if (!target.Valid()) {
				return false;
			}

			return true;
		} // CanExecute()
	} // class WriteReplyCommand
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
