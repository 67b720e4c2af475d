using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Setup.Server {
	/// <summary>
	/// Interface for server setup algorithm.
	/// Usually related to an server setup module implementation.
	/// </summary>
	public interface IServerAlgorithm : IAlgorithm {
		/// <summary>
		/// Builds a command for use with the module's Reply-method.
		/// </summary>
		/// 
		/// <param name="list">The command list that should be filled with commands.</param>
		/// <param name="source">The source of the incoming request.</param>
		/// <param name="target">The target of the outgoing reply.</param>
		/// <param name="address">The recipient's placeholder and the new name parameters.</param>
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
		void AddReply(CommandList list, SourceParameters source, TargetParameters target, AddressParameters address);

		/// <summary>
		/// Builds a command for use with the module's Read-method.
		/// </summary>
		/// 
		/// <param name="list">The command list that should be filled with commands.</param>
		/// <param name="source">The source of the incoming reply.</param>
		/// <param name="reply">The reply's parameters.</param>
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
		void AddRead(CommandList list, SourceParameters source, ReplyParameters reply);

		/// <summary>
		/// Builds a command for use with the module's Reply-method.
		/// </summary>
		/// 
		/// <param name="list">The command list that should be filled with commands.</param>
		/// <param name="target">Where to write the reply to.</param>
		/// <param name="reply">The required parameters for the reply.</param>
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
		void AddReply(CommandList list, TargetParameters target, ReplyParameters reply);
	} // interface IServerAlgorithm
} // namespace Veldetor.Secure.Setup.Server
