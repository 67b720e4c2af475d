namespace Veldetor.Core.Zip
{
	/// <summary>
	/// This enum represents the known compression methods
	/// </summary>
	public enum CompressionMethod 
	{
		/// <summary>
		/// The file is stored - no compression
		/// </summary>
		Stored		  = 0,

		/// <summary>
		/// The file is Deflated
		/// </summary>
		Deflated		= 8,
	}
}
