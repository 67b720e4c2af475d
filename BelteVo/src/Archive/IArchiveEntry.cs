/*
 * One file inside an archive that can be written to a path or a stream; PhysicalFilename records
 * where it was written.
 */
using System.IO;
using Veldetor.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace BelteVo.Archive
{
    interface IArchiveEntry
    {
        string Name { get; }
        string PhysicalFilename { get; set; }
        long Size { get; }

        void SaveAs(string fullFileName);
        void SaveTo(System.IO.Stream s);
    }
}
