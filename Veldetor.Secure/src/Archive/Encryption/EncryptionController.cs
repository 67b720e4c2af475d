using System;
using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Algorithm.VeldetorStandard;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store;

namespace Veldetor.Secure.Archive.Encryption
{
	/// <summary>The controller invokes archive encryption process in the specified <see cref="Archive.Encryption.IEncryptionAlgorithm"/>.</summary>
	public class EncryptionController : Controller, IEncryptionModule
	{
		#region Fields
		private IEncryptionAlgorithm algorithm;
		#endregion

		#region Constructors
		/// <summary>EncryptionController</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that the archive encryption process has.</param>
		public EncryptionController(IStore store)
			: this(store, VeldetorStandard.Instance) {}
		/// <summary>EncryptionController</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that the archive encryption process has.</param>
		/// <param name="algorithm">a <see cref="Archive.Encryption.IEncryptionAlgorithm"/> that creates process flow.</param>
		public EncryptionController(IStore store, IEncryptionAlgorithm algorithm)
			: base (store)
		{
			// A null algorithm is rejected here, so Encrypt can call it without checking.
			if (!ValidAlgorithm(algorithm)) throw new InvalidAlgorithmException("algorithm", algorithm);

			this.algorithm = algorithm;
		}
		#endregion

		#region Methods
		public static bool ValidAlgorithm(IEncryptionAlgorithm algorithm)
		{
			if (algorithm == null) return false;

			return true;
		}

		/// <summary>Execute archive encryption controller.</summary>
		/// <param name="source">a <see cref="Parameters.SourceParameters"/> that are source of the process.</param>
		/// <param name="target">a <see cref="Parameters.TargetParameters"/> that are target of the process.</param>
		/// <param name="address">a <see cref="Parameters.AddressParameters"/> that are valid address of the process.</param>
		/// <exception cref="Parameters.InvalidSourceException"><paramref name="source"/> is invalid.</exception>
		/// <exception cref="Parameters.InvalidTargetException"><paramref name="target"/> is invalid.</exception>
		/// <exception cref="Parameters.InvalidAddressException"><paramref name="address"/> is invalid.</exception>
		/// <exception cref="InformationException">Part of addresses are unregistered.</exception>
		public void Encrypt(SourceParameters source, TargetParameters target, Parameters.AddressParameters address)
		{
			try
			{
				// Target and address are extended before any command is built, and address
				// resolves against the Store. A null target or address is skipped here.
				if (target != null) target.Extend();
				if (address != null) address.Extend(Store);
			}
			catch (Exception) { throw; }

			// Nothing runs while the list is being built. An exception during building leaves
			// these commands unexecuted.
			CommandList cmds = new CommandList();

			try
			{
				// The header command is queued before the algorithm's encryption commands.
				WriteHeaderCommand.Add(cmds, target, algorithm.AlgorithmID(), HeaderType.Archive);

				algorithm.AddEncryption(cmds, source, target, address);
			}
			catch (InvalidListException) { throw; }
			catch (InvalidAlgorithmIDException) { throw; }
			catch (InvalidSourceException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (InvalidAddressException) { throw; }
			catch (NotImplementedException) { throw; }
			catch (Exception) { throw; }

			try { cmds.Execute(); }
			catch (InvalidSourceException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (InvalidAddressException) { throw; }
			catch (InformationException) { throw; }
			catch (Exception) { throw; }

			// Source and target are disposed only after successful execution. If an exception is
			// thrown, they stay open and the caller must close them. Address is never disposed
			// here.
			source.Dispose();
			target.Dispose();
		}
		#endregion
	}
}
