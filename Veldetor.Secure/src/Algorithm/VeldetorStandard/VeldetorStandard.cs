using System;
using System.Security.Cryptography;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	/// <summary>
	/// The standard algorithm: Rijndael bodies whose session keys travel RSA-encrypted, and the
	/// key setup by request and reply.
	/// </summary>
	internal class VeldetorStandard : ISecureAlgorithm {
		private static VeldetorStandard instance = new VeldetorStandard();

		private AlgorithmID algorithmID = new AlgorithmID(1, 1);

		private VeldetorStandard() {
		}

		public static VeldetorStandard Instance {
			get { return instance; }
		}

		public AlgorithmID AlgorithmID() {
			return algorithmID;
		}

		/// <summary>
		/// Makes a new session key for the archive, then writes the envelope and the body.
		/// </summary>
		public void AddEncryption(CommandList list, SourceParameters source, TargetParameters target, AddressParameters address) {
			RijndaelManaged rijndael = new RijndaelManaged();
			SessionParameters session = new SessionParameters();
			session.Initialize(rijndael.Key, rijndael.IV);

			WriteEnvelopeCommand.Add(list, target, session, address);
			WriteBodyCommand.Add(list, source, target, session);
		}

		/// <summary>
		/// The envelope fills the session that the body is then decrypted with.
		/// </summary>
		public void AddDecryption(CommandList list, SourceParameters source, TargetParameters target, AddressParameters address) {
			SessionParameters session = new SessionParameters();

			ReadEnvelopeCommand.Add(list, source, session, address);
			ReadBodyCommand.Add(list, source, target, session);
		}

		public void AddRequest(CommandList list, TargetParameters target, RequestParameters request) {
			WriteRequestCommand.Add(list, target, request);
		}

		public void AddAccept(CommandList list, SourceParameters source, RequestParameters request) {
			ReadReplyCommand.Add(list, source, request);
		}

		/// <summary>
		/// The request is read into reply parameters over the address' store, which the reply is
		/// then written from.
		/// </summary>
		public void AddReply(CommandList list, SourceParameters source, TargetParameters target, AddressParameters address) {
			if (address == null || !address.Extended()) {
				throw new InvalidAddressException("address", address);
			}

			ReplyParameters reply = new ReplyParameters();
			reply.Extend(address.Store);

			ReadRequestCommand.Add(list, source, reply);
			WriteReplyCommand.Add(list, target, reply);
		}

		public void AddRead(CommandList list, SourceParameters source, ReplyParameters reply) {
			ReadRequestCommand.Add(list, source, reply);
		}

		public void AddReply(CommandList list, TargetParameters target, ReplyParameters reply) {
			WriteReplyCommand.Add(list, target, reply);
		}

		/// <summary>
		/// Key information travels in setup files as binary serialized bytes.
		/// </summary>
		internal static byte[] Serialize(object graph) {
			System.IO.MemoryStream s = new System.IO.MemoryStream();
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(s, graph);

			return s.ToArray();
		}

		internal static object Deserialize(byte[] serial) {
			return new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(new System.IO.MemoryStream(serial));
		}
	} // class VeldetorStandard
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
