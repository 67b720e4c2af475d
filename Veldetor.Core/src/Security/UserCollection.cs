#region Using directives

using System;
using System.Collections;
using System.DirectoryServices;
using System.Collections.Generic;

#endregion

namespace Veldetor.Core.Security {
	/// <summary>
	/// Verzameling van Users
	/// </summary>
	[Serializable]
	public class UserCollection : CollectionBase {
		[NonSerialized]
		private bool _dataIsSorted = false;

		private bool IsSorted {
			get { return _dataIsSorted; }
			set { _dataIsSorted = value; }
		}
		public UserCollection() : base() {}

		/// <summary>
		/// Creeer een UserCollection op basis van windows directoryentries
		/// </summary>
		/// <param name="entries">Een verzameling van DirectoryEntries</param>
		public UserCollection(DirectoryEntries entries) {
			foreach (DirectoryEntry entry in entries) {
				using (entry) {
					if (entry.SchemaClassName == "User") {
						User u = new User(entry);
						if (!Contains(u))
							Add(u);
					}
				}
			}
		}

		public UserCollection(ICollection users) {
			AddRange(users);
		}

		/// <summary>
		/// Kijkt na of een verzameling die gekregen user bevat
		/// </summary>
		/// <param name="user">de user</param>
		/// <returns>bool</returns>
		public bool Contains(User user) {
			// Matches by reference through Equals, not by name, so a second User object with the
			// same name is still added.
			return InnerList.Contains(user);
		}

		/// <summary>
		/// Kijk na of de verzameling een user met gekregen naam bevat
		/// </summary>
		/// <param name="userName">naam van de user</param>
		/// <returns>bool</returns>
		public bool Contains(string userName) {
			SortIfNeeded();
			if (InnerList.BinarySearch(userName, new UserComparer()) >= 0) {
				return true;
			}
			else {
				return false;
			}
		}

		
		/// <summary>
		/// voegt een user toe
		/// </summary>
		/// <param name="user">de User die je wilt toevoegen</param>
		public void Add(User user) {
			if (Contains(user) == false) {
				this.InnerList.Add(user);
				IsSorted = false;
			}
		}

		public void AddRange(ICollection users) {
			foreach (User user in users) {
				this.Add(user);
			}
		}

		public void Synchronize(ICollection col) {
			User[] users = new User[col.Count];
			col.CopyTo(users, 0);
			this.Synchronize(users);
		}
		
		/// <summary>
		/// Matches by name: users whose names are missing from the input are removed first, then
		/// input users whose names are new are added. Existing objects are kept, not replaced.
		/// </summary>
		public void Synchronize(User[] users) {
			User[] myUsers = this.ToArray();
			UserCollection temp = new UserCollection(users);
			
            foreach (User user in myUsers) {
                if (!temp.Contains(user.Name)) {
                    // user niet gevonden, verwijderen
                    this.Remove(user);
                }
            }

			foreach (User user in users) {
				if (!this.Contains(user.Name)) {
					this.Add(user);
				}
			}
		}

		/// <summary>
		/// Verwijdert een verzameling van Users
		/// </summary>
		/// <param name="users">Te verwijderen verzameling</param>
		public void RemoveRange(ICollection users) {
			foreach (User user in users) {
				User u = FindUser(user.Name);
				if (u != null)
					Remove(u);
			}
		}

		/// <summary>
		/// Verwijdert een User
		/// </summary>
		/// <param name="user">De te verwijderen User</param>
		public void Remove(User user) {
			// Does not clear the sorted flag, since removal keeps the order.
			InnerList.Remove(user);
		}

		/// <summary>
		/// vind de index van een gegeven naam
		/// </summary>
		/// <param name="userName">naam van de User</param>
		/// <returns>negatief als niet gevonden, index in de arraylist als wel gevonden</returns>
		public int IndexOf(string userName) {
			SortIfNeeded();
			return InnerList.BinarySearch(userName, new UserComparer());
		}

		
		/// <summary>
		/// Vind een User met gekregen naam
		/// </summary>
		/// <param name="userName">Naam van de te zoeken User</param>
		/// <returns>De gevonden user</returns>
		internal User FindUser(string userName) {
			int index = IndexOf(userName);
			if (index >= 0)
				return (User) InnerList[index];
			else
				return null;
		}

		/// <summary>
		/// Ga door de indexer naar een user
		/// </summary>
		public new User this[int index] {
			get {
				SortIfNeeded();
				return (User) InnerList[index];
			}
			// The replaced user may have another name, so the list is sorted again at the next lookup.
			set { InnerList[index] = value; IsSorted = false; }
		}

		[Obsolete]
		public User this[string userName] {
			get { return this.FindUser(userName); }
		}

		/// <summary>
		/// Maakt een array van de inhoud
		/// </summary>
		/// <returns>Een array</returns>
		public new User[] ToArray() {
			SortIfNeeded();
			
			return (User[]) InnerList.ToArray (typeof(User));
		}

		/// <summary>
		/// Enumerates a sorted copy, typed so that foreach (var user in ...) gives Users
		/// </summary>
		public new IEnumerator<User> GetEnumerator() {
			return ((IEnumerable<User>) ToArray()).GetEnumerator();
		}

		/// <summary>
		/// Indien de UserCollection niet gesorteerd is, dan zal die sorteren
		/// </summary>
		private void SortIfNeeded() {
			if (!IsSorted) {
				InnerList.Sort(new UserComparer());
				IsSorted = true;
			}
		}

		
	}

	#region UserComparer
	
	/// <summary>
	/// Compares users and names both ways so BinarySearch can take a string key against User items.
	/// </summary>
	class UserComparer : IComparer {
		public int Compare(User x, string y) {
			return x.Name.CompareTo(y);
		}

		public int Compare(User x, User y) {
			return x.Name.CompareTo(y.Name);
		}
        #region IComparer Members

        public int Compare(object x, object y) {
			if (x is User && y is User) {
				return Compare((User)x, (User)y);
			}
			else if (x is User && y is string) {
				return Compare ((User) x, (string) y);
			}
			else if (x is string && y is User) {
				// Reversed argument order, so the result is negated to keep the sign correct.
				return -Compare((User)y, (string)x);
			}
			else if (x is string && y is string) {
				return ((string) x).CompareTo((string) y);
			}
			else {
				// Unsupported types compare as equal.
				return 0;
			}
		}

        #endregion
    }
	#endregion
}
