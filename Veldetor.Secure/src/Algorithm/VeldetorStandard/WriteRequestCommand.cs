/*
 * Writes a setup request: a requests element with one request element per selected principal,
 * plus, for principals flagged private, the serialized RSA public parameters of a shared setup
 * key. The key size defaults to 2048 bits and is checked against the RSA provider's legal sizes
 * when the command is built. While writing, ExecuteLogic also registers the setup key under ID -1
 * if it is missing. It registers each requested ID that is not yet in the store under the name
 * "[requested]" with no key information, so the request store changes as a side effect.
 */
using System;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store.Manager;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	internal class WriteRequestCommand : Command {
		private TargetParameters target;
		private RequestParameters request;
		private int keySize;

		private WriteRequestCommand(TargetParameters target, RequestParameters request)
			: this(target, request, 2048) {
		}

		private WriteRequestCommand(TargetParameters target, RequestParameters request, int keySize) {
			if (!ValidTarget(target)) {
				throw new InvalidTargetException("target", target);
			}

			if (!ValidRequest(request)) {
				throw new InvalidRequestException("request", request);
			}

			if (!ValidKeySize(keySize)) {
				throw new InvalidKeySizeException("keySize", keySize);
			}

			this.target = target;
			this.request = request;
			this.keySize = keySize;
		}

		public static void Add(CommandList list, TargetParameters target, RequestParameters request) {
			if (!ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new WriteRequestCommand(target, request));
			} catch (InvalidCommandException) {
				throw; // Re-throw.
			}
		}

		public static void Add(CommandList list, TargetParameters target, RequestParameters request, int keySize) {
			if (!ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new WriteRequestCommand(target, request, keySize));
			} catch (InvalidCommandException) {
				throw; // Re-throw.
			}
		}

		public static bool ValidKeySize(int keySize) {
			System.Security.Cryptography.RSACryptoServiceProvider RSA =
				new System.Security.Cryptography.RSACryptoServiceProvider();

			foreach (System.Security.Cryptography.KeySizes size in RSA.LegalKeySizes) {
				// Example: for a legal range of 384 to 16384 with step 8, 2048 passes, while 2050
				// fails because 2050 % 8 is 2.
				if (keySize >= size.MinSize && keySize <= size.MaxSize && keySize % size.SkipSize == 0) {
					return true;
				}
			}

			return false;
		} // ValidKeySize()

		public static bool ValidList(CommandList list) {
			if (list == null) {
				return false;
			}

			return true;
		} // ValidList()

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
		} // ValidTarget()

		public static bool ValidRequest(RequestParameters request) {
			if (request == null) {
				return false;
			}

			if (!request.Extended()) {
				return false;
			}

			return true;
		} // ValidRequest()

		public override void ExecuteLogic() {
			if (!target.Valid()) {
				throw new InvalidTargetException("target", target);
			}

			RSAStoreManager requestStore = new RSAStoreManager(request.Store, keySize);

			try {
				// New request.
				// <requests>
				// <request id = "userID", private = "bool">
				// <info length="X">base64RSAParams</info>
				// </request>
				// </requests>
				target.Writer.WriteStartElement("requests");

				foreach (int id in request.SelectedPrincipals) {
					target.Writer.WriteStartElement("request");

					target.Writer.WriteAttributeString("id", id.ToString());
					// bool.ToString writes "True" or "False" into the private attribute.
					target.Writer.WriteAttributeString("private", request.PrivateFlag(id).ToString());

					// Add public information if private is true.
					if (request.PrivateFlag(id)) {
						// Use a persistent key, if available.
						if (!requestStore.Contains(-1)) {
							// ID -1 holds one setup key that every private request shares; it is
							// registered once and then reused by later principals and later runs
							// on the same store.
							requestStore.Register("[setup]", -1);
						}

						System.Security.Cryptography.RSAParameters RSAParams = requestStore.FindPublicInfo(-1);

						// Increase head of param-stream to serialize RSA-object.
						System.IO.Stream s = new System.IO.MemoryStream();
						System.Runtime.Serialization.Formatters.Binary.BinaryFormatter f =
							new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

						// The RSAParameters are serialized with BinaryFormatter, and the stream is
						// rewound so that its whole content can be copied into a byte array of
						// length s.Length.
						f.Serialize(s, RSAParams);
						s.Flush();
						s.Seek(0, System.IO.SeekOrigin.Begin);

						byte[] serialRSAParams = new byte[s.Length];

						s.Read(serialRSAParams, 0, serialRSAParams.Length);

						target.Writer.WriteStartElement("info");
						// The length attribute is the byte count before base64 encoding, not the
						// length of the written text.
						target.Writer.WriteAttributeString("length", serialRSAParams.Length.ToString());
						target.Writer.WriteBase64(serialRSAParams, 0, serialRSAParams.Length);
						target.Writer.WriteEndElement();
					} // if(request.PrivateFlag(id))

					// Add requested users to store if they aren't already.
					if (!requestStore.Contains(id)) {
						// Registers directly on request.Store with null public and private info,
						// which the store leaves unset; the Contains check keeps an existing entry
						// from being registered again.
						request.Store.Register("[requested]", id, null, null);
					}

					target.Writer.WriteEndElement(); // </request>.

					target.Writer.Flush();
				}

				target.Writer.WriteEndElement(); // </requests>

				target.Writer.Flush();
			} catch (System.Security.Cryptography.CryptographicException) {
				// RSA errors keep their type; any other failure becomes InvalidTargetException.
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
	} // class WriteRequestCommand
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
