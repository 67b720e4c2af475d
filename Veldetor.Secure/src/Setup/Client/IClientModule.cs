using System.Linq;

using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Setup.Client {
	/// <summary>
	/// Interface for setup client modules.
	/// </summary>
	public interface IClientModule {
		/// <summary>
		/// Requests setup on the given target (which possibly is a server).
		/// </summary>
		/// 
		/// <param name="target">Where to write the request.</param>
		/// <param name="request">The parameters for the request (to be written).</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Request(TargetParameters target, RequestParameters request);

		/// <summary>
		/// Accepts setup (import a request from the given source).
		/// </summary>
		/// 
		/// <param name="source">Where to read the request from.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Accept(SourceParameters source);

		/// <summary>
		/// Accepts setup (import a reply from the given source) as
		/// defined by [request].
		/// </summary>
		/// 
		/// <param name="source">Where to read the reply from.</param>
		/// <param name="request">The parameters of the request to be accepted.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Accept(SourceParameters source, RequestParameters request);
	} // interface IClientModule
} // namespace Veldetor.Secure.Setup.Client
