using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Archive.Decryption {
	/// <summary>
	/// Interface for archive decryption modules.
	/// </summary>
	public interface IDecryptionModule {
		/// <summary>
		/// Decrypts the contents of [source] and writes the decrypted data to [target].
		/// </summary>
		/// 
		/// <param name="source">The source for the encrypted data.</param>
		/// <param name="target">The target to write the decrypted data to.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Decrypt(SourceParameters source, TargetParameters target);
	} // interface IDecryptionModule
} // namespace Veldetor.Secure.Archive.Decryption
