using System;
using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Algorithm.VeldetorStandard;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Store;

namespace Veldetor.Secure.Setup.Client
{
	/// <summary>The controller invokes setup process in the specified <see cref="Setup.Client.IClientAlgorithm"/>.</summary>
	public class ClientController : Controller, IClientModule
	{
		#region Fields
		private IClientAlgorithm algorithm;
		#endregion

		#region Constructors
		/// <summary>ClientController</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that the setup process has.</param>
		public ClientController(IStore store)
			: this(store, VeldetorStandard.Instance) {}
		/// <summary>ClientController</summary>
		/// <param name="store">a <see cref="Store.IStore"/> that the setup process has.</param>
		/// <param name="algorithm">a <see cref="Setup.Client.IClientAlgorithm"/> that creates process flow.</param>
		public ClientController(IStore store, IClientAlgorithm algorithm)
			: base(store)
		{
			if (!ValidAlgorithm(algorithm)) throw new InvalidAlgorithmException("algorithm", algorithm);

			this.algorithm = algorithm;
		}
		#endregion

		#region Properties
		public IClientAlgorithm Algorithm { get { return algorithm; } }
		#endregion

		#region Methods
		public static bool ValidAlgorithm(IClientAlgorithm algorithm)
		{
			if (algorithm == null) return false;

			return true;
		}
		/// <summary>Execute setup controller.</summary>
		/// <param name="target">a <see cref="TargetParameters"/> that are source of the setup.</param>
		/// <param name="request">a <see cref="RequestParameters"/> that are valid address of the setup.</param>
		/// <exception cref="Parameters.InvalidTargetException"><paramref name="target"/> is invalid.</exception>
		/// <exception cref="Parameters.InvalidRequestException"><paramref name="request"/> is invalid.</exception>
		public void Request(TargetParameters target, RequestParameters request)
		{
			try
			{
				if (target != null) target.Extend();
				if (request != null) request.Extend(Store);
			}
			catch (Exception) { throw; }

			// Invoke secure archive client flow for receiver.

			CommandList st0_cmds = new CommandList();

			// Add command to write header.
			try
			{
				WriteHeaderCommand.Add(st0_cmds, target, algorithm.AlgorithmID(), HeaderType.SetupRequest);

				algorithm.AddRequest(st0_cmds, target, request);
			}
			catch (InvalidListException) { throw; }
			catch (InvalidAlgorithmIDException) { throw; }
			catch (NotImplementedException) { throw; }
			catch (InvalidTargetException) { throw; }
			catch (InvalidRequestException) { throw; }
			catch (Exception) { throw; }

			try { st0_cmds.Execute(); }
			catch (InvalidTargetException) { throw; }
			catch (InvalidRequestException) { throw; }
			catch (Exception) { throw; }

			target.Dispose();
		}
		/// <summary>Execute setup controller.</summary>
		/// <param name="source">a <see cref="SourceParameters"/> that are reply of the setup.</param>
		/// <exception cref="Parameters.InvalidSourceException"><paramref name="source"/> is invalid.</exception>
		public void Accept(SourceParameters source)
		{
			try { Accept(source, new RequestParameters()); }
			catch (InvalidRequestException) { throw; }
		}
		/// <summary>Execute setup controller.</summary>
		/// <param name="source">a <see cref="SourceParameters"/> that are reply of the setup.</param>
		/// <param name="request">a <see cref="RequestParameters"/> that are valid address of the setup.</param>
		/// <exception cref="Parameters.InvalidSourceException"><paramref name="source"/> is invalid.</exception>
		public void Accept(SourceParameters source, RequestParameters request)
		{
			try
			{
				if (source != null) source.Extend();
				if (request != null) request.Extend(Store);
			}
			catch (Exception) { throw; }

			CommandList st0_cmds = new CommandList();
			AlgorithmID id = new AlgorithmID();

			// Add command to read header.
			try { ReadHeaderCommand.Add(st0_cmds, source, id, HeaderType.SetupReply); }
			catch (InvalidListException) { throw; }
			catch (InvalidAlgorithmIDException) { throw; }

			st0_cmds.Execute();

			IClientAlgorithm algo = null;

			try
			{
				algo = AlgorithmFactory.Instance.Produce(id);
			}
			catch (InvalidAlgorithmIDException) { throw; }
			
			st0_cmds = new CommandList();

			try
			{
				algo.AddAccept(st0_cmds, source, request);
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

			source.Dispose();
		}
		#endregion
	}
}
