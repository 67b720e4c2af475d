using System;
using System.IO;
using System.IO.Compression;

namespace Veldetor.Secure.Parameters
{
	/// <summary>The source of an .asfzip container: a zip file whose entry holds the secure-file XML.</summary>
	public class ZippedSourceParameters : SourceParameters
	{
		#region Constructors
		/// <summary>ZippedSourceParameters</summary>
		/// <param name="s">The zip file; it is read and closed here.</param>
		public ZippedSourceParameters(Stream s)
			: base(Unzip(s)) {}
		#endregion

		#region Methods
		private static Stream Unzip(Stream s)
		{
			MemoryStream ms = new MemoryStream();

			using (ZipArchive zip = new ZipArchive(s, ZipArchiveMode.Read))
			using (Stream entry = zip.Entries[0].Open())
				entry.CopyTo(ms);

			ms.Position = 0;

			return ms;
		}
		#endregion
	}
}
