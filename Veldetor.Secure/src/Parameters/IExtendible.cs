namespace Veldetor.Secure.Parameters {
	// An extendible target has its X(ML) properties set defined.
	internal interface IExtendible {
		/// <summary>
		/// True when the object's XML-related properties are set.
		/// </summary>
		bool Extended();
	} // interface IExtendible
} // namespace Veldetor.Secure.Parameters
