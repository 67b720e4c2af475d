/*
 * Persists a MemoryStore's principals to a file: the constructor reads them once through a
 * serializer, and each successful Register or Unregister rewrites the whole file from memory. The
 * serializer, plain or encrypted, is chosen at construction and used for both reading and writing.
 */
using System;
using System.Security;
using System.IO;
using System.Security.Cryptography;
using System.Security.Permissions;

using Veldetor.Secure;

namespace Veldetor.Secure.Store
{
   public class FileStore : MemoryStore
   {
      private String _fileName;

      private StoreSerializer _serializer;

      public FileStore(String fileName)
         : this(fileName, new StoreSerializer())
      {
      }

      /// <summary>
      /// A None scope selects the plain serializer; any other scope encrypts with a null key.
      /// </summary>
      public FileStore(String fileName, StoreProtectionScope protection)
         : this(fileName, (protection == StoreProtectionScope.None) ? new StoreSerializer() : new EncryptedStoreSerializer(protection, null))
      {
      }

      public FileStore(String fileName, Byte[] sharedKey)
         : this(fileName, new EncryptedStoreSerializer(StoreProtectionScope.Shared, sharedKey))
      {
      }

      internal FileStore(String fileName, StoreSerializer serializer)
      {
         _fileName = fileName;
         _serializer = serializer;
         Load();
      }

      public String FileName
      {
         get { return _fileName; }
      }

      private void Load()
      {
         // A missing file is not an error: the store starts empty and the first save creates it.
         if (!File.Exists(_fileName))
         {
            Principals = new Principal[0];
            return;
         }

         try
         {
            using (FileStream s = File.OpenRead(_fileName))
               Principals = _serializer.Load(s);
         }
         catch (Exception)
         { 
            // Any read or decrypt failure, including a wrong key or scope, stops the store from
            // opening, so no Save overwrites the file.
            throw;
         }
      }

      private void Save()
      {
         // File.Create truncates an existing file, so each save writes the full set.
         using (FileStream s = File.Create(_fileName))
            _serializer.Save(s, Principals);
      }

      public override void Register(String name, Int32 ID, Object publicInfo, Object privateInfo)
      {
         base.Register(name, ID, publicInfo, privateInfo);
         Save();
      }

      public override Boolean Unregister(Int32 ID)
      {
         // Saves only when the base removed an entry, so an unknown ID leaves the file untouched.
         if (base.Unregister(ID))
         {
            Save();
            return true;
         }
         return false;
      }

      public override Boolean ValidInfo(Object info)
      {
         if (!base.ValidInfo(info))
            return false;

         // The runtime type must also be marked serializable, since it is written to the file.
         if (!info.GetType().IsSerializable)
            return false;

         return true;
      }
   }
}
