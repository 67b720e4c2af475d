using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Veldetor.Core.Security.Cryptography
{
	/// <summary>
	/// The CryptoUtils class offers an easy way to encrypt a string by calling CryptString. The 
	/// function returns a BASE64 encoded string containing the crypted text. CryptString accepts
	/// Unicode characters.<br/>
	/// For decrypting a string use DeCryptString.
	/// </summary>
	public class CryptoUtils
	{
		/// <summary>
		/// Private, so the class is used only through its static methods.
		/// </summary>
		private CryptoUtils()
		{
		}

		#region Public Methods

		public static string CryptString(string s)
		{
			using (var ms = new MemoryStream())
			{
				using (var cs = new CryptedStream(ms, FileAccess.Write))
				{
					// StreamWriter writes UTF-8 by default, which matches the StreamReader default
					// in DeCryptString, so Unicode text survives the round trip.
					using (var sw = new StreamWriter(cs))
					{
						sw.Write(s);
					}
				}

				// ToArray runs only after the writer and crypted stream have been closed, so all
				// buffered output has reached ms first.
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>
		/// Input that is not valid Base64 throws FormatException before any decryption happens.
		/// </summary>
		public static string DeCryptString(string s)
		{
			// convert the BASE64-string in a byte-array ...
			var cryptedBytes = Convert.FromBase64String(s);
			using (var ms = new MemoryStream(cryptedBytes.Length))
			{
				// put the byte-array to a memory stream
				ms.Write(cryptedBytes, 0, cryptedBytes.Length);
				ms.Flush();
				ms.Position = 0; // move to offset 0, otherwise a CryptographicException will be thrown

				using (var cs = new CryptedStream(ms, FileAccess.Read))
					using (var sr = new StreamReader(cs))
						return sr.ReadToEnd();
			}
		}

        /// <summary>
        /// Creates a random initialization vector of 16 bytes.
        /// </summary>
        /// <returns></returns>
        public static byte[] GenerateIV()
        {
	        var rngCsp = RandomNumberGenerator.Create();
	        var iv = new byte[16];
	        rngCsp.GetBytes(iv);
	        return iv;
        }

		#endregion
	}
}
