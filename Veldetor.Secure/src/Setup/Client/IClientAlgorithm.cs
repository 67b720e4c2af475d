using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Setup.Client {
	/// <summary>
	/// Interface for client setup algorithm.
	/// Usually related to an client setup module implementation.
	/// </summary>
	public interface IClientAlgorithm : IAlgorithm {
		/// <summary>
		/// Builds a command for use with the module's Request-method.
		/// </summary>
		/// 
		/// <param name="list">The command list that should be filled with commands.</param>
		/// <param name="target">The request's target.</param>
		/// <param name="request">The request parameters.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		/// 
		/// <remarks>
		/// Due to the nature of this project you may rename this method/add more
		/// parameters, but _NOTHING_ else!
		/// 
		/// The method still has to be _PUBLIC_ and MUST throw an exception upon
		/// invalid parameters.
		/// </remarks>
		void AddRequest(CommandList list, TargetParameters target, RequestParameters request);

		/// <summary>
		/// Builds a command for use with the module's Accept-method.
		/// </summary>
		/// 
		/// <param name="list">The command list that should be filled with commands.</param>
		/// <param name="source">The reply's source.</param>
		/// <param name="request">The request's parameters.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		/// 
		/// <remarks>
		/// Due to the nature of this project you may rename this method/add more
		/// parameters, but _NOTHING_ else!
		/// 
		/// The method still has to be _PUBLIC_ and MUST throw an exception upon
		/// invalid parameters.
		/// </remarks>
		void AddAccept(CommandList list, SourceParameters source, RequestParameters request);
	} // interface IClientAlgorithm
} // namespace Veldetor.Secure.Setup.Client
