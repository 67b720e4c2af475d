/*
 * Reads a zip with SharpZipLib and wraps each file entry in a ZipEntry that calls back here for
 * its bytes. Open also extracts every entry into a new registered temporary folder. The ZipFile is
 * kept in a field, so entries can only be read after Open and while the source stream stays
 * readable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Veldetor.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace BelteVo.Archive
{
    class ZipArchive : IArchive
    {
        ZipFile _zipFile;

        public virtual void Open(Stream s)
        {
            var zipFile = new ZipFile(s);
            _zipFile = zipFile;
            var files = new List<IArchiveEntry>();
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zipFile)
            {
                // Directory entries are skipped, because SaveAll creates folders from each file's
                // path.
                if (!entry.IsFile) continue;
                ZipEntry ourFileEntry = new ZipEntry(this);
                ourFileEntry.Name = entry.Name;
                ourFileEntry.Size = entry.Size;
                ourFileEntry._entry = entry;
                files.Add(ourFileEntry);
            }
            _files = files.AsReadOnly();
            // A GUID-named folder under the system temp path keeps each opening apart from earlier
            // ones.
            var tempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDirectory);
            Program.RegisterTemporaryFile(tempDirectory);
            SaveAll(tempDirectory);
        }

        public void SaveAll(string folderName)
        {
            foreach (var item in Files)
            {
                // Entry names can hold subfolders or ".." parts, so the combined path is checked
                // before any file is created.
                var targetFileName = Path.Combine(folderName, item.Name);
                if (!IsInsideFolder(folderName, targetFileName))
                {
                    throw new IOException("Archive entry '" + item.Name + "' does not resolve to a location inside the target folder.");
                }
                Directory.CreateDirectory(Path.GetDirectoryName(targetFileName));
                using (var target = File.Create(targetFileName))
                {
                    item.SaveTo(target);
                    item.PhysicalFilename = targetFileName;
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests for a prefix match. The added trailing
        /// separator stops a root of "C:\out" from matching "C:\output\x". A null or empty folder
        /// means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string folderName, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folderName) ? "." : folderName);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        IList<IArchiveEntry> _files;
        public IList<IArchiveEntry> Files 
        { 
            get 
            { 
                return _files;
            } 
        }


        internal void SaveTo(ZipEntry entry, Stream to)
        {
            using (var inStream = _zipFile.GetInputStream(entry._entry))
            {
                byte[] buffer = new byte[4096];
                int read;
                while ((read = inStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    to.Write(buffer, 0, read);
                }
            }
        }
    }
}
