/*
 * Contract for an archive that opens from a stream, lists its file entries and extracts them all
 * into a folder.
 */
using System.Collections.Generic;
using System.IO;
using Veldetor.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace BelteVo.Archive
{
    interface IArchive
    {
        void Open(Stream s);

        void SaveAll(string folderName);

        IList<IArchiveEntry> Files { get; }
    }
}
