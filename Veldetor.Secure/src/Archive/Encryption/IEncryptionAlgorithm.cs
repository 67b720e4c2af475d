using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Archive.Encryption {
	/// <summary>
	/// Interface for archive encryption algorithm.
	/// Usually related to an encryption module implementation.
	/// </summary>
	public interface IEncryptionAlgorithm : IAlgorithm {
		/// <summary>
		/// Builds a command for use with an archive encryption module.
		/// </summary>
		/// 
		/// <param name="list">The command list that should be filled with commands.</param>
		/// <param name="source">The data source.</param>
		/// <param name="target">The file/-stream the archive is written to.</param>
		/// <param name="address">The recipient addressees.</param>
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
		void AddEncryption(CommandList list, SourceParameters source, TargetParameters target, AddressParameters address);
	} // interface IEncryptionAlgorithm
} // namespace Veldetor.Secure.Archive.Encryption
