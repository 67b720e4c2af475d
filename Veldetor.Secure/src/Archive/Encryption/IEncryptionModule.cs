using Veldetor.Secure.Algorithm;
using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Archive.Encryption {
	/// <summary>
	/// Interface for archive encryption modules.
	/// </summary>
	public interface IEncryptionModule{
		/// <summary>
		/// Encrypts the contents of [source]and writes the encrypted data to [target].
		/// </summary>
		/// 
		/// <param name="source">The uncrypted source data.</param>
		/// <param name="target">The target to write the encrypted data to.</param>
		/// <param name="address">The recipients' key information.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">If any of the given parameters is invalid.</exception>
		void Encrypt(SourceParameters source, TargetParameters target, AddressParameters address);
	} // interface IEncryptionModule
} // namespace Veldetor.Secure.Archive.Encryption
