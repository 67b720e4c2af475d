using Veldetor.Secure.Archive.Decryption;
using Veldetor.Secure.Archive.Encryption;
using Veldetor.Secure.Setup.Client;
using Veldetor.Secure.Setup.Server;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	/// <summary>
	/// An algorithm that serves every module: archive encryption and decryption, and both sides
	/// of the key setup.
	/// </summary>
	internal interface ISecureAlgorithm : IEncryptionAlgorithm, IDecryptionAlgorithm, IClientAlgorithm, IServerAlgorithm {
	} // interface ISecureAlgorithm
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
