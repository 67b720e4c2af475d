using System;
using System.DirectoryServices;
using System.Collections.Generic;
 
namespace Veldetor.Core.Security {
	/// <summary>
	/// Enthält Information over een Veldetor gebruiker
	/// </summary>
	[System.Serializable]
	public class User : IComparable<User> {
		private string _name;
		private string _fullName;
		private string _password;
		private string _windowsName;
		private readonly bool _isWindowsUser;
		
		private RoleCollection _roles;

		/// <summary>
		/// Cached ReadOnly membership; null means not computed yet. AddRole and RemoveRole reset
		/// it.
		/// </summary>
		private bool? _readOnly;


		private System.Guid _openCompany;
		private string _openFactory;
		private string _openState;
		private object[] _openArgs;

		public User() {
			_roles = new RoleCollection();
		}

		public User(string userName) : this() {
			this._name = userName;
		}
		public User(string userName, string fullName, string password) : this() {
			this._name = userName;
			this._fullName = fullName;
			this._password = password;
			_windowsName = string.Empty;
		}
		public User(DirectoryEntry user) : this() {
			_isWindowsUser = true;
			_name = user.Name;
			PropertyValueCollection fullName = user.Properties["FullName"];

			//volledige winduowsname, als domain\username opstellen
			string[] paths = user.Path.Split('/');
			if (paths.Length > 1) {
				_windowsName = paths[paths.Length-2] + @"\" + paths[paths.Length-1];
			}
			else {
				_windowsName = user.Path;
			}

			//fullname kan niet opgehaald worden als we users van een workstation halen
			if (fullName.Value == null)
				_fullName = string.Empty;
			else
				_fullName = (string) fullName[0];
		}
		#region Properties

		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		public string FullName {
			get { 
				// Empty falls back to Name, but null is returned as null.
				if (string.Empty.Equals (_fullName))
					return Name;
				return _fullName; }
			set { _fullName = value; }
		}

		public string WindowsName {
			get { return _windowsName; }
			set { _windowsName = value; }
		}

		/// <summary>
		/// An empty stored password yields a new random 6 to 12 character string on every read, so
		/// two reads differ.
		/// </summary>
		public string Password {
			get { 
				if (_password != null && _password.Length > 0)
					return _password;
				else {
					return StringUtils.GetRandomString (6, 12);
				}
			}
			set { this._password = value; }
		}

		public bool IsWindowsUser {
			get { return _isWindowsUser; }
		}

		/// <summary>
		/// Administrators are never read-only; their check is not cached, so it follows the current
		/// admin state.
		/// </summary>
		public bool IsReadOnly() {
			if (TelraraApp.Secure.IsAdministrator) 
				return false;

			if (!_readOnly.HasValue)
				_readOnly = IsInRole("ReadOnly");

			return _readOnly.Value;
		}
		#endregion

		#region IsInRole methods

		public bool IsInRole(string roleName) {
			return _roles.Contains(roleName);
		}

		public bool IsInRoleOrAdmin(string roleName) {
			if (TelraraApp.Secure.IsAdministrator)
				return true;
			return IsInRole(roleName);
		}
		#endregion

		#region Add and remove role methods

		/// <summary>
		/// Unknown role names are silently ignored; only roles in the application list can be
		/// assigned.
		/// </summary>
		public void AddRole(string roleName) {
			if (TelraraApp.Secure.Roles.Contains(roleName)) {
				_roles.Add(roleName);
			}
			this._readOnly = null;
		}

		public void RemoveRole(string roleName) {
			_roles.Remove(roleName);
			this._readOnly = null;
		}
		#endregion

		#region Roles
		public Role[] Roles {
			get { return _roles.ToArray(); }
		}
		#endregion

		#region ToString

		public override string ToString() {
			if (WindowsName != null && WindowsName.Length > 0) {
				return Name + " [" + this.WindowsName + "]";
			}
			else {
				return Name;
			}
		}

		#endregion

		#region Implementation of IComparable
		/// <summary>
		/// Vergelijkt User met een andere user, gebaseerd op de Naam
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo(User other) {
			// Throws on a null Name or a null other.
			return this.Name.CompareTo(other.Name);
		}

		#endregion

		#region Open State
		/// <summary>
		/// Welk bedrijf open was toen het programma beëindigd is
		/// </summary>
		public System.Guid OpenCompany {
            get { return this._openCompany; }
            set { this._openCompany = value; }
        }

		/// <summary>
		/// Welke module geopend was toen het programma beëindigd is
		/// </summary>
		public string OpenModule {
            get { return _openFactory; }
            set { _openFactory = value; }
        }

		/// <summary>
		/// Welke status die module gehad heeft toen het programma beëindigd is
		/// </summary>
		public string OpenState {
            get { return _openState; }
            set { _openState = value; }
        }

		/// <summary>
		/// gekregen argumenten van de module
		/// </summary>
		public object[] OpenArgs {
            get { return _openArgs; }
            set { this._openArgs = value; }
        }
		#endregion
	}
}
