using System.Linq;

using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Setup.Server {
	/// <summary>
	/// Interface for setup server modules.
	/// </summary>
	public interface IServerModule {
		/// <summary>
		/// Send a setup reply to the source's requester.
		/// </summary>
		/// 
		/// <param name="source">Where to read the request from.</param>
		/// <param name="target">Where to write the reply.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Reply(SourceParameters source, TargetParameters target);

		/// <summary>
		/// Reads a setup reply from the source.
		/// </summary>
		/// 
		/// <param name="source">Where to read the reply from.</param>
		/// <param name="reply">The required parameters for the reply.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Read(SourceParameters source, ReplyParameters reply);

		/// <summary>
		/// Send a setup reply to the source's requester.
		/// </summary>
		/// 
		/// <param name="target">Where to write the reply.</param>
		/// <param name="reply">The required parameters for the reply.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Reply(TargetParameters target, ReplyParameters reply);
	} // interface IServerModule
} // namespace Veldetor.Secure.Setup.Server
