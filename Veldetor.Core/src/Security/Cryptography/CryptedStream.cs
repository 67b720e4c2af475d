using System;
using System.IO;
using System.Security.Cryptography;

namespace Veldetor.Core.Security.Cryptography
{
	/// <summary>
	/// Rijndael stream (16-byte blocks) over another stream: what is written is encrypted, what is
	/// read is decrypted. Disposing a writing stream writes the final block and closes the
	/// underlying stream.
	/// </summary>
	public class CryptedStream : CryptoStream
	{
		private static readonly byte[] KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		private static readonly byte[] IV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		#region Constructors

		/// <summary>
		/// Uses the class's own key and IV.
		/// </summary>
		public CryptedStream(Stream stream, FileAccess access) : this(stream, access, KEY, IV)
		{
		}

		/// <summary>
		/// The key is 16, 24 or 32 bytes long, the IV 16 bytes. FileAccess.Write encrypts, anything
		/// else decrypts.
		/// </summary>
		public CryptedStream(Stream stream, FileAccess access, byte[] key, byte[] iv)
			: base(stream, CreateTransform(access, key, iv), access == FileAccess.Write ? CryptoStreamMode.Write : CryptoStreamMode.Read)
		{
		}

		#endregion

		#region Private Methods

		private static ICryptoTransform CreateTransform(FileAccess access, byte[] key, byte[] iv)
		{
			using (Rijndael rijndael = Rijndael.Create())
			{
				rijndael.BlockSize = 128;
				return access == FileAccess.Write ? rijndael.CreateEncryptor(key, iv) : rijndael.CreateDecryptor(key, iv);
			}
		}

		#endregion
	}
}
