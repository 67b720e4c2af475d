namespace Veldetor.Secure.Store {
	/// <summary>
	/// An enum for the store protection scope.
	/// Use with StoreProtector.
	/// </summary>
	public enum StoreProtectionScope {
		/// <summary>
		/// No store protection.
		/// </summary>
		None,
		/// <summary>
		/// User store protection.
		/// </summary>
		User,
		/// <summary>
		/// Machine store protection.
		/// </summary>
		Machine,
		/// <summary>
		/// Shared store protection for all users.
		/// </summary>
		Shared
	} // enum StoreProtectionScope
} // namespace Veldetor.Secure.Store
