using System;
using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Algorithm.VeldetorStandard;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store;

namespace Veldetor.Secure.Archive.Decryption
{
	/// <summary>The controller invokes archive decryption process in the <see cref="Archive.Decryption.IDecryptionAlgorithm"/> that the archive's header names.</summary>
	public class DecryptionController : Controller, IDecryptionModule
	{
		#region Constructors
		/// <summary>DecryptionController</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that holds the recipient's private key.</param>
		public DecryptionController(IStore store)
			: base (store) {}
		#endregion

		#region Methods
		/// <summary>Execute archive decryption controller.</summary>
		/// <param name="source">a <see cref="Parameters.SourceParameters"/> that are the archive.</param>
		/// <param name="target">a <see cref="Parameters.TargetParameters"/> that get the plain data; it stays plain, not extended.</param>
		/// <exception cref="Parameters.InvalidSourceException"><paramref name="source"/> is invalid.</exception>
		/// <exception cref="Parameters.InvalidTargetException"><paramref name="target"/> is invalid.</exception>
		/// <exception cref="PrivateKeyNotFoundException">The store holds no recipient's private key.</exception>
		public void Decrypt(SourceParameters source, TargetParameters target)
		{
			Parameters.AddressParameters address = new Parameters.AddressParameters();

			try
			{
				if (source != null) source.Extend();
				if (address != null) address.Extend(Store);
			}
			catch (Exception) { throw; }

			CommandList st0_cmds = new CommandList();
			AlgorithmID id = new AlgorithmID();

			// Add command to read header.
			try { ReadHeaderCommand.Add(st0_cmds, source, id, HeaderType.Archive); }
			catch (InvalidListException) { throw; }
			catch (InvalidAlgorithmIDException) { throw; }

			st0_cmds.Execute();

			IDecryptionAlgorithm algo = null;

			try
			{
				algo = AlgorithmFactory.Instance.Produce(id);
			}
			catch (InvalidAlgorithmIDException) { throw; }

			CommandList st1_cmds = new CommandList();

			try
			{
				algo.AddDecryption(st1_cmds, source, target, address);
			}
			catch (InvalidListException) { throw; }
			catch (InvalidSourceException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (InvalidAddressException) { throw; }
			catch (NotImplementedException) { throw; }
			catch (Exception) { throw; }

			try { st1_cmds.Execute(); }
			catch (InvalidSourceException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (PrivateKeyNotFoundException) { throw; }
			catch (Exception) { throw; }

			source.Dispose();
			target.Dispose();
		}
		#endregion
	}
}
