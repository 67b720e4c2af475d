using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Veldetor.Secure.Store
{
   /// <summary>
   /// Writes a store's principals plainly, as a binary serialized array.
   /// </summary>
   public class StoreSerializer
   {
      internal virtual Principal[] Load(Stream s)
      {
         return (Principal[])new BinaryFormatter().Deserialize(s);
      }

      internal virtual void Save(Stream s, Principal[] principals)
      {
         new BinaryFormatter().Serialize(s, principals);
      }
   }
}
