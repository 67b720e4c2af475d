/*
 * Adds encryption around the plain binary store format. Load reads the whole stream into memory,
 * decrypts it by scope and hands the plain bytes to the base deserializer. Save serializes through
 * the base into memory, encrypts the bytes and writes them out. With scope Shared the file holds
 * the IV followed by the Rijndael ciphertext under the shared key. A scope other than the three
 * cases leaves the bytes unchanged in both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Veldetor.Secure.Store
{
   /// <summary>
   /// Writes a store's principals encrypted: scope User or Machine through ProtectedData, scope
   /// Shared with Rijndael under the shared key (the IV leads the file).
   /// </summary>
   public class EncryptedStoreSerializer : StoreSerializer
   {
      private StoreProtectionScope _scope;

      private Byte[] _sharedKey;

      public EncryptedStoreSerializer(StoreProtectionScope scope, Byte[] sharedKey)
      {
         _scope = scope;
         _sharedKey = sharedKey;
      }

      internal override Principal[] Load(Stream s)
      {
         MemoryStream encrypted = new MemoryStream();
         s.CopyTo(encrypted);
         Byte[] data = encrypted.ToArray();

         switch (_scope)
         {
            case StoreProtectionScope.User:
               data = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
               break;
            case StoreProtectionScope.Machine:
               data = ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
               break;
            case StoreProtectionScope.Shared:
               RijndaelManaged rijndael = new RijndaelManaged();
               // The default Rijndael block is 128 bits, so the IV is 128 / 8 = 16 bytes, taken
               // from the front of the file.
               Byte[] iv = new Byte[rijndael.BlockSize / 8];
               Array.Copy(data, iv, iv.Length);
               // The ciphertext starts after the IV. For example, a 64-byte file gives
               // TransformFinalBlock(data, 16, 48). The shared key must be the one used when
               // saving.
               data = rijndael.CreateDecryptor(_sharedKey, iv).TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
               break;
         }

         return base.Load(new MemoryStream(data));
      }

      internal override void Save(Stream s, Principal[] principals)
      {
         MemoryStream plain = new MemoryStream();
         base.Save(plain, principals);
         Byte[] data = plain.ToArray();

         switch (_scope)
         {
            case StoreProtectionScope.User:
               data = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
               break;
            case StoreProtectionScope.Machine:
               data = ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
               break;
            case StoreProtectionScope.Shared:
               RijndaelManaged rijndael = new RijndaelManaged();
               // No IV is set here, so RijndaelManaged makes a new one. Writing it ahead of the
               // ciphertext gives the layout Load reads back.
               rijndael.Key = _sharedKey;
               s.Write(rijndael.IV, 0, rijndael.IV.Length);
               data = rijndael.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
               break;
         }

         // For scope Shared this follows the IV already written above.
         s.Write(data, 0, data.Length);
      }
   }
}
