using System.Linq;

using Veldetor.Secure.Store;

namespace Veldetor.Secure.Store.Manager {
	/// <summary>
	/// Interface for store routers.
	/// </summary>
	public interface IStoreManager {
		/// <summary>
		/// Gets the underlying store's registered IDs.
		/// </summary>
		int[] RegisteredIDs { get; }

		/// <summary>
		/// Reports if the name manager's store contains the given ID.
		/// 
		/// Reports true if id exists, otherwise false.
		/// </summary>
		/// 
		/// <param name="ID">The name to look for.</param>
		/// 
		/// <returns>True, if the underlying store keeps a principal with the given ID, otherwise false.</returns>
		bool Contains(int ID);

		/// <summary>
		/// Finds an ID's name.
		/// </summary>
		/// 
		/// <param name="ID">The principal to look for.</param>
		/// 
		/// <returns>The id's name.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.InvalidInformationException">If The requested ID hasn't been registered.</exception>
		string FindName(int ID);

		/// <summary>
		/// Reports if an ID contains stored public information.
		/// 
		/// Reports true if key information exists, otherwise false.
		/// </summary>
		/// 
		/// <param name="ID">The ID to look for.</param>
		/// <returns>True, if the principal has public information, otherwise false.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If the requested ID hasn't been registered.</exception>
		bool HasPublicInfo(int ID);

		/// <summary>
		/// Reports if an ID contains stored private information.
		/// 
		/// Reports true if key information exists, otherwise false.
		/// </summary>
		/// 
		/// <param name="ID">The ID to look for.</param>
		/// <returns>True, if the principal has private information, otherwise false.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If the requested ID hasn't been registered.</exception>
		bool HasPrivateInfo(int ID);

		/// <summary>
		/// Registers a name with the store, negotiates an ID and leaves the
		/// key information empty.
		/// </summary>
		/// 
		/// <param name="name">The principal's name.</param>
		/// 
		/// <returns>The new principal's ID.</returns>
		/// 
		/// <exception cref="Veldetor.Secure.Store.InvalidInformationException">If a key information object is a null reference or an invalid name is given.</exception>
		int Register(string name);

		/// <summary>
		/// Registers a name with the store, adopts an ID and leaves the
		/// key information empty.
		/// </summary>
		/// 
		/// <param name="name">The principal's name.</param>
		/// <param name="ID">The new ID.</param>
		/// 
		/// <exception cref="Veldetor.Secure.Store.InvalidInformationException">If a key information object is a null reference or an invalid name is given.</exception>
		/// <exception cref="Veldetor.Secure.Store.UnregisteredIDException">If the ID already exists with the store.</exception>
		void Register(string name, int ID);

		/// <summary>
		/// Unregisters an existing ID.
		/// 
		/// Reports true if id existed, otherwise false.
		/// </summary>
		/// 
		/// <param name="ID">The id to remove from the store.</param>
		/// <returns>True, if the ID was unregistered, otherwise false, if the ID didn't exist.</returns>
		bool Unregister(int ID);

		/// <summary>
		/// Reports if a name is valid (trimming and length).
		/// </summary>
		/// 
		/// <param name="name">The name to check.</param>
		/// <returns>True, if the name is valid, otherwise false.</returns>
		bool ValidName(string name);
	} // interface IStoreManager
} // namespace Veldetor.Secure.Store.Manager
