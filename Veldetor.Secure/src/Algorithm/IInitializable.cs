namespace Veldetor.Secure.Algorithm {
	/// <summary>
	/// Tells whether an object has been given its values yet; commands check this before running.
	/// </summary>
	internal interface IInitializable {
		bool Initialized();
	} // interface IInitializable
} // namespace Veldetor.Secure.Algorithm
