using System;

namespace Veldetor.Core.Security {
	/// <summary>
	/// Thrown when the current user may not use a part of Veldetor, e.g. RoleAdminForm without
	/// administrator rights.
	/// </summary>
	public class AccessDeniedException : Exception {
		public AccessDeniedException() : base("Access denied.") {
		}
	}
}
