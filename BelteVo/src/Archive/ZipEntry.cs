/*
 * Adapts one SharpZipLib entry to IArchiveEntry. It keeps the owning archive and the library
 * entry, and passes all reading to the archive, which must already be open.
 */
using System.IO;
using Veldetor.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace BelteVo.Archive
{
    class ZipEntry : IArchiveEntry
    {
        public ZipEntry(ZipArchive parent)
        {
            _parent = parent;
        }

        private ZipArchive _parent;
        internal ICSharpCode.SharpZipLib.Zip.ZipEntry _entry;

        public string Name { get; internal set; }

        public long Size { get; internal set; }

        public void SaveAs(string fullFileName)
        {
            using (var file = File.Create(fullFileName))
            {
                SaveTo(file);
                // Set only after SaveTo returns; if it throws, the old value stays.
                PhysicalFilename = fullFileName;
            }
        }

        public void SaveTo(System.IO.Stream s)
        {
            _parent.SaveTo(this, s);
        }

        public string PhysicalFilename { get; set; }
    }
}
