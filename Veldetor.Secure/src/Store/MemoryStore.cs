/*
 * Keeps principals in one array that every change replaces with a new array, built by copying into
 * a list, changing it and calling ToArray. An array already handed out by Principals or
 * RegisteredIDs is therefore not altered by later changes. Lookups search linearly by ID, and Find
 * throws UnregisteredIDException for an unknown ID, so the Find and Has methods throw rather than
 * return false. MergeWith copies another store's principals in through Register.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Veldetor.Secure.Store
{
   /// <summary>
   /// A store that keeps its principals in memory.
   /// </summary>
   public class MemoryStore : IStore
   {
      private Principal[] _principals = new Principal[0];

      public MemoryStore()
      {
      }

      internal Principal[] Principals
      {
         get { return _principals; }
         set { _principals = value; }
      }

      public Int32[] RegisteredIDs
      {
         // IDs come in array order: registration order, where a re-registered ID keeps its place.
         get { return Array.ConvertAll(_principals, p => p.ID); }
      }

      private Int32 IndexOf(Int32 ID)
      {
         return Array.FindIndex(_principals, p => p.ID == ID);
      }

      private Principal Find(Int32 ID)
      {
         Int32 index = IndexOf(ID);
         if (index < 0)
            throw new UnregisteredIDException("ID", ID);

         return _principals[index];
      }

      public Boolean Contains(Int32 ID)
      {
         return IndexOf(ID) >= 0;
      }

      /// <summary>
      /// The new ID follows the highest registered one.
      /// </summary>
      public Int32 Register(String name, Object publicInfo, Object privateInfo)
      {
         // The new ID is one past the highest registered ID, and never below 0. Registered {0, 3}
         // gives 4, registered {-5} gives 0, and an empty store gives 0.
         Int32 ID = 0;
         foreach (Int32 registered in RegisteredIDs)
            ID = Math.Max(ID, registered + 1);

         Register(name, ID, publicInfo, privateInfo);
         return ID;
      }

      /// <summary>
      /// An ID that is registered already gets the new name and information.
      /// </summary>
      public virtual void Register(String name, Int32 ID, Object publicInfo, Object privateInfo)
      {
         if (!ValidName(name))
            throw new InvalidNameException("name", name);
         // Null info is accepted and stored as null, which makes HasPublicInfo or HasPrivateInfo
         // return false. Non-null info must pass ValidInfo, which subclasses may override.
         if (publicInfo != null && !ValidInfo(publicInfo))
            throw new InvalidInfoException("publicInfo", publicInfo);
         if (privateInfo != null && !ValidInfo(privateInfo))
            throw new InvalidInfoException("privateInfo", privateInfo);

         Principal principal;
         principal.ID = ID;
         principal.name = name;
         principal.publicInfo = publicInfo;
         principal.privateInfo = privateInfo;

         List<Principal> principals = new List<Principal>(_principals);
         // An existing ID is overwritten in place, so its position and the array length stay the
         // same.
         Int32 index = IndexOf(ID);
         if (index < 0)
            principals.Add(principal);
         else
            principals[index] = principal;
         _principals = principals.ToArray();
      }

      public virtual Boolean Unregister(Int32 ID)
      {
         Int32 index = IndexOf(ID);
         if (index < 0)
            return false;

         List<Principal> principals = new List<Principal>(_principals);
         // Removing an entry shifts later principals down one position.
         principals.RemoveAt(index);
         _principals = principals.ToArray();
         return true;
      }

      public String FindName(Int32 ID)
      {
         return Find(ID).name;
      }

      public Object FindPublicInfo(Int32 ID)
      {
         return Find(ID).publicInfo;
      }

      public Boolean HasPublicInfo(Int32 ID)
      {
         return Find(ID).publicInfo != null;
      }

      public Object FindPrivateInfo(Int32 ID)
      {
         return Find(ID).privateInfo;
      }

      public Boolean HasPrivateInfo(Int32 ID)
      {
         return Find(ID).privateInfo != null;
      }

      public Boolean ValidName(String name)
      {
         // Names that are null, empty or only whitespace are rejected.
         if (name == null || name.Trim().Length == 0)
            return false;

         return true;
      }

      public virtual Boolean ValidInfo(Object info)
      {
         return info != null;
      }

      public void SaveTo(Stream s, StoreSerializer serializer)
      {
         serializer.Save(s, _principals);
      }

      public void MergeWith(IStore store)
      {
         // Principals with the same ID are overwritten by the other store's values. An invalid
         // name or info makes Register throw partway through, and the IDs merged before it stay
         // merged.
         foreach (Int32 ID in store.RegisteredIDs)
            Register(store.FindName(ID), ID, store.FindPublicInfo(ID), store.FindPrivateInfo(ID));
      }
   }
}
