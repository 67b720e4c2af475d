/*
 * Picks an archive reader from the file's extension, opens the file for reading and passes the
 * stream to the reader's Open. On success the stream stays open for the archive to read from; if
 * Open throws, the stream is disposed and the exception rethrown.
 */
using System;
using System.IO;

namespace BelteVo.Archive
{
    static class ArchiveOpener
    {
        public static IArchive Open(string fullFileName)
        {
            // Extensions match case-insensitively. Unknown ones return null before the file is
            // opened, so callers must check for null.
            string extension = Path.GetExtension(fullFileName).ToLowerInvariant();
            IArchive archive;
            switch (extension)
            {
                case ".zip":
                    archive = new ZipArchive();
                    break;
                case ".veldetor":
                    archive = new Archive2004();
                    break;
                case ".asfzip":
                    archive = new Archive2008();
                    break;
                default:
                    return null;
            }
            var file = File.OpenRead(fullFileName);
            try
            {
                archive.Open(file);
            }
            catch
            {
                file.Dispose();
                // A bare throw keeps the original stack trace.
                throw;
            }
            return archive;
        }
    }
}
