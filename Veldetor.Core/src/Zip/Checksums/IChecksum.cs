namespace Veldetor.Core.Zip.Checksums
{
	/// <summary>
	/// Only space saving documentation
	/// </summary>
	interface IChecksum
	{
		/// <summary>
		/// Returns the data checksum computed so far.
		/// </summary>
		long Value
		{ get; }
		
		/// <summary>
		/// Resets the data checksum as if no update was ever called.
		/// </summary>
		void Reset();

		/// <summary>
		/// Adds one byte to the data checksum.
		/// </summary>
		/// <param name="bval">
		/// The data value to add. The high byte of the int is ignored.
		/// </param>
		void Update(int bval);
		
		/// <summary>
		/// Updates the data checksum with the bytes taken from the array.
		/// </summary>
		/// <param name="buffer">
		/// buffer an array of bytes
		/// </param>
		void Update(byte[] buffer);
		
		/// <summary>
		/// Adds the byte array to the data checksum.
		/// </summary>
		/// <param name="buf">
		/// The buffer which contains the data
		/// </param>
		/// <param name="off">
		/// The offset in the buffer where the data starts
		/// </param>
		/// <param name="len">
		/// the number of data bytes to add
		/// </param>
		void Update(byte[] buf, int off, int len);
	}
}
