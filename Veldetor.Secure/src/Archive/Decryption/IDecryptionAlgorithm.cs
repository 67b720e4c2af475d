using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Archive.Decryption {
	/// <summary>
	/// Interface for archive decryption algorithm.
	/// Usually related to an decryption module implementation.
	/// </summary>
	public interface IDecryptionAlgorithm : IAlgorithm {
		/// <summary>
		/// Builds a command for use with an archive decryption module.
		/// </summary>
		/// 
		/// <param name="list">The command list that should be filled with commands.</param>
		/// <param name="source">The source archive to be read.</param>
		/// <param name="target">The file/-stream the archive's payload is written to.</param>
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
		void AddDecryption(CommandList list, SourceParameters source, TargetParameters target, AddressParameters address);
	} // interface IDecryptionAlgorithm
} // namespace Veldetor.Secure.Archive.Decryption
