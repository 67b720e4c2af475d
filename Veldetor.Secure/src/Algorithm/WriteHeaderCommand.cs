/*
 * Starts an archive on the target and writes its header section, which records the algorithm's ID
 * and version. Add checks that the target is valid and extended and that an AlgorithmID is given,
 * then queues the command. The AlgorithmID may still be uninitialized when queued but must be
 * initialized when ExecuteLogic runs. ReadHeaderCommand reads this output back.
 */
using System;

using Veldetor.Secure;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm {
	internal class WriteHeaderCommand : Command {
		private TargetParameters target;
		private AlgorithmID algorithmID;
		private HeaderType headerType;

		private WriteHeaderCommand(TargetParameters target, AlgorithmID algorithmID, HeaderType headerType) {
			if (!ValidTarget(target)) {
				throw new InvalidTargetException("target", target);
			}
			if (!ValidAlgorithmID(algorithmID)) {
				throw new InvalidAlgorithmIDException("algorihtmID", algorithmID);
			}

			this.target = target;
			this.algorithmID = algorithmID;
			this.headerType = headerType;
		}

		public static void Add(CommandList list, TargetParameters target, AlgorithmID algorithmID, HeaderType headerType) {
			if (!ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new WriteHeaderCommand(target, algorithmID, headerType));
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

		public static bool ValidAlgorithmID(AlgorithmID algorithmID) {
			if (algorithmID == null) {
				return false;
			}

			// algorithmID can be any serializable integral value,
			// restriction would demand additional documentation.

			return true;
		}

		public override void ExecuteLogic() {
			if (!target.Valid()) {
				throw new InvalidTargetException("target", target);
			}

			if (!algorithmID.Initialized()) {
				throw new InvalidAlgorithmIDException("algorithmID", algorithmID);
			}

			try {
				// The enum name becomes the archive's file type; for example, HeaderType.Archive
				// writes "Archive", which ReadHeaderCommand compares on reading.
				target.StartArchive(headerType.ToString());

				// <header>
				// <algorithm id="algorithmID.ID" version="algorithmID.Version" />
				// </header>
				target.StartXmlSection("header");

				target.Writer.WriteStartElement("algorithm");
				// The id attribute must come before version, because ReadHeaderCommand reads them
				// by position, index 0 then index 1.
				target.Writer.WriteAttributeString("id", algorithmID.ID.ToString());
				target.Writer.WriteAttributeString("version", algorithmID.Version.ToString());
				target.Writer.WriteEndElement();

				target.CloseXmlSection();

				target.Writer.Flush();
			} catch (Exception) {
				// Any failure while writing, including one from StartArchive, is reported as
				// InvalidTargetException.
				throw new InvalidTargetException("target", target);
			}
		} // ExecuteLogic()

		public override bool CanExecute() {
			if (!target.Valid()) {
				return false;
			}
			
			if (!algorithmID.Initialized()) {
				return false;
			}

			return true;
		} // CanExecute()
	} // class WriteHeaderCommand
} // namespace Veldetor.Secure.Algorithm
