/*
 * Decrypts an archive's body section with Rijndael into a plain output stream, using the key and
 * IV held by a SessionParameters. Add checks the source (valid and extended), the target (valid
 * and not extended) and the session, then queues the command. The session only needs to be
 * initialized by the time ExecuteLogic runs. ExecuteLogic copies the encrypted section block by
 * block through a write-mode CryptoStream that wraps target.Stream.
 */
using System;
using System.Security.Cryptography;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	internal class ReadBodyCommand : Command {
		private SessionParameters session;

		private SourceParameters source;
		private TargetParameters target;

		private ReadBodyCommand(SourceParameters source, TargetParameters target, SessionParameters session) {
			if (!ValidSource(source)) {
				throw new InvalidSourceException("source", source);
			}

			if (!ValidTarget(target)) {
				throw new InvalidTargetException("target", target);
			}

			if (!ValidSession(session)) {
				throw new InvalidSessionException("session", session);
			}

			this.source = source;
			this.target = target;
			this.session = session;
		}

		public static void Add(CommandList list, SourceParameters source, TargetParameters target, SessionParameters session) {
			if (!ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new ReadBodyCommand(source, target, session));
			} catch (InvalidCommandException) {
				throw; // Re-throw.
			}
		}

		public static bool ValidList(CommandList list) {
			if (list == null) {
				return false;
			}

			return true;
		}

		public static bool ValidSource(SourceParameters source) {
			if (source == null) {
				return false;
			}

			if (!source.Valid()) {
				return false;
			}

			if (!source.Extended()) {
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

			// The target must not be extended, because decrypted bytes go straight to
			// target.Stream and not through an XML writer.
			if (target.Extended()) {
				return false;
			}

			return true;
		}

		public static bool ValidSession(SessionParameters session) {
			if (session == null) {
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
				// DecryptionStreams are write-only.
				RijndaelManaged rijndael = new RijndaelManaged();
				CryptoStream decryptionStream = new CryptoStream(target.Stream, rijndael.CreateDecryptor(session.Key, session.IV),
				                                                 CryptoStreamMode.Write);

				// Read the body's data out of the archive (encrypted
				// by Rijndael), and write the data
				// directly to the decryption stream.
				//
				// This happens block by block, until no bytes are left
				// in the archive.
				byte[] dataBlock = new byte[rijndael.BlockSize / 8];
				System.IO.Stream encryptedStream = source.OpenSectionData("body");
				int dataBlockSize;
				// Read may return fewer bytes than the buffer holds, so only dataBlockSize bytes
				// are written; with Rijndael's default 128-bit block the buffer is 16 bytes.
				while ((dataBlockSize = encryptedStream.Read(dataBlock, 0, dataBlock.Length)) > 0) {
					decryptionStream.Write(dataBlock, 0, dataBlockSize);
				}

				// Completes the last block and strips its padding; without this call the final
				// plaintext bytes are never written to the target.
				decryptionStream.FlushFinalBlock();
			} catch (CryptographicException) {
				// Cryptographic errors, such as bad padding from a wrong key or IV, pass through
				// unchanged instead of being reported as a bad source.
				throw; // Re-throw. Rijndael
			} catch (Exception) {
				throw new InvalidSourceException("source", source);
			}
		} // ExecuteLogic()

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
	} // class ReadBodyCommand
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
