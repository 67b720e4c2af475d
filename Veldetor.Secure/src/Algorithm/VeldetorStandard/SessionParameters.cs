using System;
using System.Security.Cryptography;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	/// <summary>
	/// The Rijndael key and IV of one archive; set once, by the encryption or by reading the
	/// envelope.
	/// </summary>
	internal class SessionParameters : IInitializable {
		private byte[] key;
		private byte[] iv;

		public byte[] Key {
			get { return key; }
		}

		public byte[] IV {
			get { return iv; }
		}

		/// <returns>True, if the key and IV were set, otherwise false, if they had been set before.</returns>
		public bool Initialize(byte[] key, byte[] iv) {
			if (Initialized()) {
				return false;
			}

			RijndaelManaged rijndael = new RijndaelManaged();

			if (key == null || !rijndael.ValidKeySize(key.Length * 8)) {
				throw new InvalidKeyException("key", key);
			}

			if (iv == null || iv.Length != rijndael.BlockSize / 8) {
				throw new InvalidIVException("iv", iv);
			}

			this.key = key;
			this.iv = iv;

			return true;
		} // Initialize()

		public bool Initialized() {
			if (key == null || iv == null) {
				return false;
			}

			return true;
		} // Initialized()
	} // class SessionParameters
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
