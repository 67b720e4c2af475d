using System;

namespace Veldetor.Secure.Store {
	/// <summary>
	/// Interface for stores.
	/// </summary>
	public interface IStore {
		/// <summary>
		/// Gets the store's registered IDs.
		/// </summary>
		int[] RegisteredIDs { get; }
		
		/// <summary>
		/// Reports if the store contains the given ID.
		/// </summary>
		/// 
		/// <param name="ID">The id to look for.</param>
		/// 
		/// <returns>True, if the id is registered with the store, otherwise false.</returns>
		bool Contains(int ID);

		/// <summary>
		/// Registers an ID with the store, using any of the given
		/// available information.
		/// </summary>
		/// 
		/// <param name="name">The ID's name.</param>
		/// <param name="publicInfo">The ID's public key information.</param>
		/// <param name="privateInfo">The ID's private key information.</param>
		/// 
		/// <returns>The new principal's ID.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.InvalidInformationException">If an invalid name or any invalid key information is given (name: no storeInfo, publicInfo, privateInfo).</exception>
		/// 
		/// <remarks>
		/// If each value is set to null, it's just not stored.
		/// </remarks>
		int Register(string name, Object publicInfo, Object privateInfo);

		/// <summary>
		/// Registers an ID with the store following preset values.
		/// </summary>
		/// 
		/// <param name="name">The ID's new name.</param>
		/// <param name="ID">The existing ID.</param>
		/// <param name="publicInfo">The ID's new public information.</param>
		/// <param name="privateInfo">The ID's new private information.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Store.InvalidInformationException">If an invalid name or any invalid key information is given (name: no storeInfo, publicInfo, privateInfo).</exception>
		/// 
		/// <remarks>
		/// If each value is set to null, it's just not stored.
		/// </remarks>
		void Register(string name, int ID, Object publicInfo, Object privateInfo);

		/// <summary>
		/// Unregister a registered ID, along with its key information.
		/// 
		/// Reports true if id existed, otherwise false.
		/// </summary>
		/// 
		/// <param name="ID">The id to unregister.</param>
		/// <returns>True, if the ID was unregistered, otherwise false, if the ID didn't exist.</returns>
		bool Unregister(int ID);

		/// <summary>
		/// Finds an ID's name.
		/// </summary>
		/// 
		/// <param name="ID">The lookup ID.</param>
		/// <returns>The ID's name.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If The requested ID hasn't been registered.</exception>
		string FindName(int ID);

		/// <summary>
		/// Finds an ID's public key information.
		/// </summary>
		/// 
		/// <param name="ID">The id to look for.</param>
		/// <returns>The ID's public key information.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If the requested ID hasn't been registered.</exception>
		object FindPublicInfo(int ID);

		/// <summary>
		/// Reports if an ID contains stored public information.
		/// </summary>
		/// 
		/// <param name="ID">The ID to look for.</param>
		/// <returns>True, if the id has public information, otherwise false.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If the requested ID hasn't been registered.</exception>
		bool HasPublicInfo(int ID);

		/// <summary>
		/// Finds an ID's private key information.
		/// </summary>
		/// 
		/// <param name="ID">The id to look for.</param>
		/// <returns>The ID's private key information.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If the requested ID hasn't been registered.</exception>
		object FindPrivateInfo(int ID);

		/// <summary>
		/// Reports if an ID contains stored private information.
		/// </summary>
		/// 
		/// <param name="ID">The ID to look for.</param>
		/// <returns>True, if the ID has private information, otherwise false.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If the requested ID hasn't been registered.</exception>
		bool HasPrivateInfo(int ID);

		/// <summary>
		/// Returns true, if the given name can be stored, otherwise false.
		/// </summary>
		/// 
		/// <param name="name">The name to be checked.</param>
		/// <returns>True, if the name can be stored, otherwise false.</returns>
		bool ValidName(string name);

		/// <summary>
		/// Returns true, if the given key information object can be stored, otherwise false
		/// </summary>
		/// 
		/// <param name="info">The key information object to be checked.</param>
		/// <returns>True, if the key information object can be stored, otherwise false</returns>
		bool ValidInfo(Object info);

		/// <summary>
		/// Saves the store using an external serializer.
		/// </summary>
		/// 
		/// <param name="s">The target the store is beeing written to.</param>
		/// <param name="serializer">The serializer to use.</param>
		void SaveTo(System.IO.Stream s, StoreSerializer serializer);

		/// <summary>
		/// Merges the stored data of another store into the current one.
		/// </summary>
		/// 
		/// <param name="store">The store whose data is used for merging.</param>
		void MergeWith(IStore store);
	} // interface IStore
} // namespace Veldetor.Secure.Store
