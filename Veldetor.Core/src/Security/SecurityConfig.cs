using System;
using System.Collections.Generic;

namespace Veldetor.Core.Security {
	/// <summary>
	/// The settings of the veldetor/security section, e.g.
	/// &lt;security provider="Forms" persist="MyHost.SecurityFile,MyHost" adminPassword="secret" /&gt;.
	/// provider is Forms (FormsAuthorization, the default) or Windows (WindowsAuthorization); persist
	/// names the ISecurityPersist class, loaded with TelraraApp.LoadObject, that keeps users and roles.
	/// </summary>
	public class SecurityConfig {
		private static SecurityConfig _instance;

		private readonly Config _config;
		private string _provider = "Forms";
		private string _persist;
		private string _adminPassword;

		/// <summary>
		/// Read again when Config.Instance is another one (Config.UseConfigFile).
		/// </summary>
		public static SecurityConfig Instance {
			get {
				if (_instance == null || _instance._config != Config.Instance)
					_instance = new SecurityConfig(Config.Instance);
				return _instance;
			}
		}

		private SecurityConfig(Config config) {
			_config = config;

			IDictionary<string, string> security = config.GetSectionDict("veldetor/security");
			foreach (KeyValuePair<string, string> kvp in security) {
				switch (kvp.Key) {
					case "provider":
						_provider = kvp.Value;
						break;
					case "persist":
						_persist = kvp.Value;
						break;
					case "adminPassword":
						_adminPassword = kvp.Value;
						break;
				}
			}
		}

		#region Properties

		public bool UseWindowsAuthorization {
			get { return string.Equals(_provider, "Windows", StringComparison.InvariantCultureIgnoreCase); }
		}

		public string Persist {
			get { return _persist; }
		}

		public string AdminPassword {
			get { return _adminPassword; }
		}

		#endregion
	}
}
