/*
 * Runs the server side of setup: reading a request file, choosing the algorithm it names, and
 * writing a reply. Reply(source, target) does this in one pass. Alternatively, Read fills a
 * ReplyParameters, and Reply(target, reply) later writes it with the controller's own algorithm.
 * Each pass runs its command lists in order, because the header must be read into an AlgorithmID
 * before AlgorithmFactory can produce the matching algorithm.
 */
using System;
using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Algorithm.VeldetorStandard;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store;

namespace Veldetor.Secure.Setup.Server
{
	/// <summary>The controller invokes setup process in the specified <see cref="IServerAlgorithm"/>.</summary>
	public class ServerController : Controller, IServerModule
	{
		#region Fields
		/// <summary>
		/// Among these methods, only Reply(target, reply) uses this; the other paths use the
		/// algorithm named in the request header.
		/// </summary>
		private IServerAlgorithm algorithm;
		#endregion

		#region Constructors
		/// <summary>ServerController</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that the setup process has.</param>
		public ServerController(IStore store)
			: this(store, VeldetorStandard.Instance) {}
		/// <summary>ServerController</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that the setup process has.</param>
		/// <param name="algorithm">a <see cref="IServerAlgorithm"/> that creates process flow.</param>
		public ServerController(IStore store, IServerAlgorithm algorithm)
			: base(store)
		{
			if (!ValidAlgorithm(algorithm)) throw new InvalidAlgorithmException("algorithm", algorithm);

			this.algorithm = algorithm;
		}
		#endregion

		#region Properties
		public IServerAlgorithm Algorithm { get { return algorithm; } }
		#endregion

		#region Methods
		public static bool ValidAlgorithm(IServerAlgorithm algorithm)
		{
			if (algorithm == null) return false;

			return true;
		}

		public void Reply(SourceParameters source, TargetParameters target)
		{
			// No address comes from the caller; a new one is bound to this controller's store.
			Parameters.AddressParameters address = new Parameters.AddressParameters();

			try
			{
				if (source != null) source.Extend();
				if (target != null) target.Extend();
				if (address != null) address.Extend(Store);
			}
			catch (Exception) { throw; }

			// Invoke secure archive client flow for receiver.

			CommandList st0_cmds = new CommandList();
			// It stays uninitialized here and goes to the header command, which runs before
			// Produce reads it.
			AlgorithmID id = new AlgorithmID();

			// Add command to read header.
			try { ReadHeaderCommand.Add(st0_cmds, source, id, HeaderType.SetupRequest); }
			catch (InvalidListException) { throw; }
			catch (InvalidAlgorithmIDException) { throw; }

			// This must run before Produce, which depends on the ID handled by this list's header
			// command.
			st0_cmds.Execute();

			IServerAlgorithm algo = null;

			try
			{
				// The algorithm comes from the request header, not from this controller's
				// algorithm field.
				algo = AlgorithmFactory.Instance.Produce(id);
			}
			catch (InvalidAlgorithmIDException) { throw; }

			CommandList st1_cmds = new CommandList();

			try
			{
				// The reply header reuses the request's ID, so both files name the same algorithm
				// and version.
				WriteHeaderCommand.Add(st1_cmds, target, id, HeaderType.SetupReply);

				algo.AddReply(st1_cmds, source, target, address);
			}
			catch (InvalidListException) { throw; }
			catch (NotImplementedException) { throw; }
			catch (InvalidSourceException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (InvalidAddressException) { throw; }
			catch (Exception) { throw; }

			try { st1_cmds.Execute(); }
			catch (InvalidSourceException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (Exception) { throw; }

			// Disposal happens only after both lists have run; if anything throws earlier, the
			// caller still owns source and target.
			source.Dispose();
			target.Dispose();
		}
		/// <summary>Execute setup controller.</summary>
		/// <param name="source">a <see cref="SourceParameters"/> that are request of the setup.</param>
		/// <param name="reply">a <see cref="ReplyParameters"/> that the request is read into, for <see cref="Reply(TargetParameters, ReplyParameters)"/>.</param>
		/// <exception cref="Parameters.InvalidSourceException"><paramref name="source"/> is invalid.</exception>
		public void Read(SourceParameters source, ReplyParameters reply)
		{
			try
			{
				if (source != null) source.Extend();
				if (reply != null) reply.Extend(Store);
			}
			catch (Exception) { throw; }

			// Invoke secure archive client flow for receiver.

			CommandList st0_cmds = new CommandList();
			AlgorithmID id = new AlgorithmID();

			// Add command to read header.
			try { ReadHeaderCommand.Add(st0_cmds, source, id, HeaderType.SetupRequest); }
			catch (InvalidListException) { throw; }
			catch (InvalidAlgorithmIDException) { throw; }

			st0_cmds.Execute();

			IServerAlgorithm algo = null;

			try
			{
				algo = AlgorithmFactory.Instance.Produce(id);
			}
			catch (InvalidAlgorithmIDException) { throw; }

			// A fresh list keeps the header command, which has already run, from running a second
			// time.
			st0_cmds = new CommandList();

			try
			{
				// Fills reply from the request body for a later Reply(target, reply).
				algo.AddRead(st0_cmds, source, reply);
			}
			catch (InvalidListException) { throw; }
			catch (InvalidSourceException) { throw; }
			catch (InvalidRequestException) { throw; }
			catch (NotImplementedException) { throw; }
			catch (Exception) { throw; }

			try { st0_cmds.Execute(); }
			catch (InvalidSourceException) { throw; }
			catch (InvalidRequestException) { throw; }
			catch (Exception) { throw; }

			// Only source is disposed here; reply keeps its selections for the later reply step.
			source.Dispose();
		}
		public void Reply(TargetParameters target, ReplyParameters reply)
		{
			try
			{
				if (target != null) target.Extend();
				if (reply != null) reply.Extend(Store);
			}
			catch (Exception) { throw; }

			CommandList cmds = new CommandList();

			try
			{
				// Uses this controller's algorithm and its AlgorithmID, not one read from any
				// file.
				WriteHeaderCommand.Add(cmds, target, algorithm.AlgorithmID(), HeaderType.SetupReply);

				algorithm.AddReply(cmds, target, reply);
			}
			catch (InvalidListException) { throw; }
			catch (InvalidAlgorithmIDException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (InvalidRequestException) { throw; }
			catch (NotImplementedException) { throw; }
			catch (Exception) { throw; }

			try { cmds.Execute(); }
			catch (InvalidTargetException) { throw; }
			catch (InvalidRequestException) { throw; }
			catch (Exception) { throw; }

			// Only target is closed here; reply stays with the caller.
			target.Dispose();
		}
		#endregion
	}
}
