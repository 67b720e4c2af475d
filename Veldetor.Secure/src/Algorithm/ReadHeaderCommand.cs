/*
 * Reads an archive's header and fills an uninitialized AlgorithmID with the algorithm ID and
 * version stored there. Add checks the arguments through the private constructor and queues the
 * command on a CommandList. ExecuteLogic later checks the source's file type against the
 * HeaderType, opens the header section and reads the algorithm element. The AlgorithmID is the
 * shared output: it must be uninitialized both when the command is queued and when it runs, so
 * after a successful run CanExecute reports false.
 */
using System;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm {
	internal class ReadHeaderCommand : Command {
		private SourceParameters source;
		private AlgorithmID algorithmID;
		private HeaderType headerType;

		private ReadHeaderCommand(SourceParameters source, AlgorithmID algorithmID, HeaderType headerType) {
			if (!ValidSource(source)) {
				throw new InvalidSourceException("source", source);
			}

			if (!ValidAlgorithmID(algorithmID)) {
				throw new InvalidAlgorithmIDException("algorihtmID", algorithmID);
			}

			this.source = source;
			this.algorithmID = algorithmID;
			this.headerType = headerType;
		}

		public static void Add(CommandList list, SourceParameters source, AlgorithmID algorithmID, HeaderType headerType) {
			if (!ValidList(list)) {
				throw new InvalidListException("list", list);
			}

			try {
				list.Add(new ReadHeaderCommand(source, algorithmID, headerType));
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

		public static bool ValidAlgorithmID(AlgorithmID algorithmID) {
			if (algorithmID == null) {
				return false;
			}

			// ExecuteLogic fills in the AlgorithmID, so one that is already initialized is
			// rejected rather than overwritten.
			if (algorithmID.Initialized()) {
				return false;
			}

			return true;
		}

		public override void ExecuteLogic() {
			if (!source.Valid()) {
				throw new InvalidSourceException("source", source);
			}

			if (algorithmID.Initialized()) {
				throw new InvalidAlgorithmIDException("algorithmID", algorithmID);
			}

			try {
				// The file type must equal the enum name; for example, HeaderType.SetupReply needs
				// the file type "SetupReply" that WriteHeaderCommand passes to StartArchive.
				if (!source.GetSecureFileType().Equals(headerType.ToString())) {
					throw new Exception();
				}

				// <header>
				// <algorithm id = "algorithmID.ID" version = "algorithmID.Version" />
				// </header>

				if (!source.OpenXmlSection("header")) {
					throw new Exception();
				}

				if (!source.Reader.ReadToDescendant("algorithm")) {
					throw new Exception();
				}

				// Attributes are read by position, not by name: index 0 is taken as the ID and
				// index 1 as the version, in the order WriteHeaderCommand writes them.
				source.Reader.MoveToAttribute(0);
				int ID = Convert.ToInt32(source.Reader.Value);

				source.Reader.MoveToAttribute(1);
				int VERSION = Convert.ToInt32(source.Reader.Value);

				if (!algorithmID.Initialize(ID, VERSION)) {
					throw new Exception();
				}

				if (!source.Reader.MoveToElement()) {
					throw new Exception();
				}
			} catch (Exception) {
				// Every failure in the block surfaces as InvalidSourceException, including a false
				// return and a non-numeric attribute rejected by Convert.ToInt32.
				throw new InvalidSourceException("source", source);
			}
		} // ExecuteLogic()

		public override bool CanExecute() {
			if (!source.Valid()) {
				return false;
			}

			if (algorithmID.Initialized()) {
				return false;
			}

			return true;
		} // CanExecute()
	} // class ReadHeaderCommand
} // namespace Veldetor.Secure.Algorithm
