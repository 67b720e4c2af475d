/*
 * Decrypts the incoming stream through CryptedStream into a temporary file in 8 KB chunks, then
 * hands that file, rewound, to the base class to read as a zip.
 */
using System.IO;
using Veldetor.Core.Security.Cryptography;

namespace BelteVo.Archive
{
    class Archive2004 : ZipArchive
    {

        override public void Open(System.IO.Stream s)
        {
            string fileName;
            var tempStore = Program.CreateTemporaryFile("BelteVo.Tmp", out fileName);
            using (CryptedStream cs = new CryptedStream(s, FileAccess.Read))
            {
                byte[] decryptBuffer = new byte[8192];
                int read;
                while ((read = cs.Read(decryptBuffer, 0, decryptBuffer.Length)) > 0)
                {
                    tempStore.Write(decryptBuffer, 0, read);
                }
                // The copy loop leaves the position at the end, so it is reset for the base
                // reader.
                tempStore.Position = 0;
                base.Open(tempStore);
            }
        }
    }
}
