/*
 * Encrypts a plain source stream with the session's Rijndael key and IV and writes the ciphertext,
 * base64 encoded, as a data element inside the target's body section. Instances come only from
 * Add, which validates source, target and session before queueing the command on a CommandList.
 * When run, the session must already hold its key and IV, since ExecuteLogic rechecks all three.
 */
using System;
using System.Security.Cryptography;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	/// <summary>
	/// Encrypts the plain, non-extended source with the session's Rijndael key and IV into the
	/// archive's body section.
	/// </summary>
	internal class WriteBodyCommand : Command {
		private SessionParameters session;

		private SourceParameters source;
		private TargetParameters target;

		/// <summary>
		/// Each check throws before any field is set, so a rejected command is never built.
		/// </summary>
		private WriteBodyCommand(SourceParameters source, TargetParameters target, SessionParameters session) {
			if (!ValidSource(source)) {
				throw new InvalidSourceException("source", source);
			}

			if (!WriteHeaderCommand.ValidTarget(target)) {
				throw new InvalidTargetException("target", target);
			}

			if (!ReadBodyCommand.ValidSession(session)) {
				throw new InvalidSessionException("session", session);
			}

			this.source = source;
			this.target = target;
			this.session = session;
		}

		public static void Add(CommandList list, SourceParameters source, TargetParameters target, SessionParameters session) {
			if (!ReadBodyCommand.ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new WriteBodyCommand(source, target, session));
			} catch (InvalidCommandException) {
				throw; // Re-throw.
			}
		}

		/// <summary>
		/// Rejects null, invalid and extended sources, so only raw payload is encrypted.
		/// </summary>
		public static bool ValidSource(SourceParameters source) {
			if (source == null) {
				return false;
			}

			if (!source.Valid()) {
				return false;
			}

			// The input is raw payload, so an extended (XML) source is rejected here.
			if (source.Extended()) {
				return false;
			}

			return true;
		}

		public override void ExecuteLogic() {
			if (!source.Valid()) {
				throw new InvalidSourceException("source", source);
			}

			if (!target.Valid()) {
				throw new InvalidTargetException("target", target);
			}

			if (!session.Initialized()) {
				throw new InvalidSessionException("session", session);
			}

			try {
				// EncryptionStreams are read here, so the source is encrypted while it is read.
				RijndaelManaged rijndael = new RijndaelManaged();
				// In Read mode each Read pulls plain bytes from source.Stream and returns
				// ciphertext, so the source is never buffered whole.
				CryptoStream encryptionStream = new CryptoStream(source.Stream, rijndael.CreateEncryptor(session.Key, session.IV),
				                                                 CryptoStreamMode.Read);

				// <body>
				// <data>base64RijndaelEncryptedSource</data>
				// </body>
				target.StartXmlSection("body");
				target.Writer.WriteStartElement("data");

				byte[] dataBlock = new byte[8192];
				int dataBlockSize;
				// Read returns 0 only at end of stream; a short final chunk is written with its
				// actual count, so stale buffer bytes never reach the output.
				while ((dataBlockSize = encryptionStream.Read(dataBlock, 0, dataBlock.Length)) > 0) {
					target.Writer.WriteBase64(dataBlock, 0, dataBlockSize);
				}

				target.Writer.WriteEndElement(); // </data>
				target.CloseXmlSection(); // </body>

				target.Writer.Flush();
			} catch (CryptographicException) {
				// Rijndael errors keep their type; any other failure, such as a write error, is
				// reported as an invalid target.
				throw; // Re-throw. Rijndael
			} catch (Exception) {
				throw new InvalidTargetException("target", target);
			}
		} // ExecuteLogic()

		/// <summary>
		/// Execute calls this first and throws InvalidCommandException when it returns false.
		/// </summary>
		public override bool CanExecute() {
			if (!source.Valid()) {
				return false;
			}

			if (!target.Valid()) {
				return false;
			}

			if (!session.Initialized()) {
				return false;
			}

			return true;
		} // CanExecute()
	} // class WriteBodyCommand
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
