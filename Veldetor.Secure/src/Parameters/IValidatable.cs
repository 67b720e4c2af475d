namespace Veldetor.Secure.Parameters {
	internal interface IValidatable {
		/// <summary>
		/// True when the parameters can currently be used; commands check this again before
		/// running.
		/// </summary>
		bool Valid();
	} // interface IValidatable
} // namespace Veldetor.Secure.Parameters
