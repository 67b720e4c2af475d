using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Veldetor.Core.Security.FormsSecurity;
using Veldetor.Core.Security.WindowsSecurity;

namespace Veldetor.Core.Security {
	/// <summary>
	/// De beveiliging van Veldetor: de gebruikers en rollen, de aangemelde gebruiker en of die
	/// administrator is. TelraraApp.Secure geeft de ene instantie.
	/// </summary>
	public class TelraraSecurity {
		private UserCollection _users;
		private RoleCollection _roles;
		private IAuthorizationProvider _provider;
		private ISecurityPersist _persist;

		public TelraraSecurity() {
			SetData(new UserCollection(), new RoleCollection());
		}

		#region Properties

		public UserCollection Users {
			get { return _users; }
		}

		public RoleCollection Roles {
			get { return _roles; }
		}

		public User CurrentUser {
			get { return _provider == null ? null : _provider.CurrentUser; }
		}

		public bool IsLoggedIn {
			get { return _provider != null && _provider.IsLoggedIn; }
		}

		public bool IsAdministrator {
			get { return _provider != null && _provider.IsAdministrator; }
		}

		#endregion

		#region Login

		/// <summary>
		/// Loads users and roles through the ISecurityPersist of the security section, lets the
		/// configured provider read the command line and log in, and tells whether Veldetor may run.
		/// </summary>
		public bool InitSecurity(string[] args) {
			SecurityConfig config = TelraraApp.Config.SecurityConfig;

			_persist = config.Persist == null ? null : TelraraApp.LoadObject(config.Persist) as ISecurityPersist;
			Load();

			if (config.UseWindowsAuthorization)
				_provider = new WindowsAuthorization();
			else
				_provider = new FormsAuthorization();

			_provider.ParseCommandline(this, args);
			_provider.Initialize(this);
			return _provider.ExecutionAllowed(this);
		}

		/// <summary>
		/// Reads /user:name and /password:secret, the /name:value form Config reads. The
		/// administrator password gives the temporary Veldetor user with isAdmin set, a user name
		/// (any case) with its password gives that user; else null.
		/// </summary>
		public User ParseCommandline(string[] args, out bool isAdmin) {
			string userName = null;
			string password = null;

			foreach (string arg in args) {
				string lowerArg = arg.ToLowerInvariant();
				if (lowerArg.StartsWith("/user:"))
					userName = arg.Substring(6).Trim(new[] { ' ', '\'', '"' });
				else if (lowerArg.StartsWith("/password:"))
					password = arg.Substring(10).Trim(new[] { ' ', '\'', '"' });
			}

			isAdmin = IsAdminPassword(password);
			if (isAdmin)
				return new User("Veldetor", "Veldetor", "Veldetor");

			if (userName != null && password != null) {
				foreach (User user in _users) {
					if (string.Compare(user.Name, userName, true) == 0 && string.Compare(user.Password, password, false) == 0)
						return user;
				}
			}
			return null;
		}

		/// <summary>
		/// True for the administrator password of the security section. An empty password, or no
		/// administrator password in the section, is never accepted.
		/// </summary>
		public bool IsAdminPassword(string password) {
			string adminPassword = TelraraApp.Config.SecurityConfig.AdminPassword;
			if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(adminPassword))
				return false;
			return string.Compare(adminPassword, password, false) == 0;
		}

		/// <summary>
		/// Asks the provider for the administrator password (AdminLoginForm, owned by owner) unless
		/// the user is administrator already.
		/// </summary>
		public bool UpgradeToAdmin(object owner) {
			if (!IsAdministrator)
				_provider.UpgradeToAdmin(this, owner);
			return IsAdministrator;
		}

		#endregion

		#region Persistence

		/// <summary>
		/// Users and roles are kept as one binary-serialized pair, made with
		/// StorageUtils.EncryptAndCompress; no data gives empty lists.
		/// </summary>
		private void Load() {
			byte[] data = _persist == null ? null : _persist.ReadSecurityData();
			if (data == null || data.Length == 0) {
				SetData(new UserCollection(), new RoleCollection());
				return;
			}

			using (MemoryStream ms = new MemoryStream(StorageUtils.DecryptAndDecompress(data))) {
				object[] stored = (object[]) new BinaryFormatter().Deserialize(ms);
				SetData((UserCollection) stored[0], (RoleCollection) stored[1]);
			}
		}

		/// <summary>
		/// Writes the users and roles through the ISecurityPersist of the security section.
		/// </summary>
		public void Save() {
			using (MemoryStream ms = new MemoryStream()) {
				new BinaryFormatter().Serialize(ms, new object[] { _users, _roles });
				_persist.WriteSecurityData(StorageUtils.EncryptAndCompress(ms.ToArray()));
			}
		}

		private void SetData(UserCollection users, RoleCollection roles) {
			_users = users;
			_roles = roles;
			_roles.RoleRemoved += new TelraraEventHandler(OnRoleRemoved);
		}

		/// <summary>
		/// A role removed from the application is taken from every user; empty args (Clear) take
		/// all roles.
		/// </summary>
		private void OnRoleRemoved(object sender, TelraraEventArgs e) {
			foreach (User user in _users) {
				foreach (Role role in user.Roles) {
					if (e.Value == null || role.CompareTo(e.Value) == 0)
						user.RemoveRole(role.Name);
				}
			}
		}

		#endregion
	}
}
