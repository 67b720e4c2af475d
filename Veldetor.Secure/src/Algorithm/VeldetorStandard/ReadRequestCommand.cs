using System;
using System.Security.Cryptography;
using System.Xml;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	/// <summary>
	/// Reads a setup request into reply parameters: each requested id is selected, with the
	/// requester's setup public key where the request asks for the private key.
	/// </summary>
	internal class ReadRequestCommand : Command {
		private SourceParameters source;
		private ReplyParameters reply;

		private ReadRequestCommand(SourceParameters source, ReplyParameters reply) {
			if (!ReadHeaderCommand.ValidSource(source)) {
				throw new InvalidSourceException("source", source);
			}

			if (!WriteRequestCommand.ValidRequest(reply)) {
				throw new InvalidRequestException("reply", reply);
			}

			this.source = source;
			this.reply = reply;
		}

		public static void Add(CommandList list, SourceParameters source, ReplyParameters reply) {
			if (!ReadHeaderCommand.ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new ReadRequestCommand(source, reply));
			} catch (InvalidCommandException) {
				throw; // Re-throw.
			}
		}

		/// <summary>
		/// Reads the next info element, whose length attribute must match its decoded bytes, as
		/// public RSA parameters.
		/// </summary>
		internal static RSAParameters ReadInfo(XmlTextReader reader) {
			if (!reader.ReadToFollowing("info")) {
				throw new Exception();
			}

			int length = Convert.ToInt32(reader.GetAttribute("length"));
			byte[] serialRSAParams = Convert.FromBase64String(reader.ReadString());

			if (serialRSAParams.Length != length) {
				throw new Exception();
			}

			return (RSAParameters)VeldetorStandard.Deserialize(serialRSAParams);
		} // ReadInfo()

		public override void ExecuteLogic() {
			if (!source.Valid()) {
				throw new InvalidSourceException("source", source);
			}

			try {
				// <requests>
				// <request id = "userID", private = "bool">
				// <info length="X">base64RSAParams</info>
				// </request>
				// </requests>
				if (!source.OpenXmlSection("requests")) {
					throw new Exception();
				}

				while (source.Reader.ReadToFollowing("request")) {
					int id = Convert.ToInt32(source.Reader.GetAttribute("id"));

					if (Convert.ToBoolean(source.Reader.GetAttribute("private"))) {
						reply.Select(id, ReadInfo(source.Reader));
					} else {
						reply.Select(id);
					}
				}
			} catch (Exception) {
				// Any parse or format failure is reported as an invalid source.
				throw new InvalidSourceException("source", source);
			}
		} // ExecuteLogic()

		public override bool CanExecute() {
			if (!source.Valid()) {
				return false;
			}

			return true;
		} // CanExecute()
	} // class ReadRequestCommand
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
