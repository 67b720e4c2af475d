/*
 * Decrypts the incoming stream with a controller built on the program key store, buffers the plain
 * bytes in memory, then has the base class read them as a zip.
 */
using System.IO;
using Veldetor.Secure;
using Veldetor.Secure.Parameters;
using Veldetor.Secure.Archive.Decryption;

namespace BelteVo.Archive
{
    class Archive2008 : ZipArchive
    {

        override public void Open(Stream s)
        {
            var controller = new DecryptionController(Program.KeyStore);
            var source = new ZippedSourceParameters(s);
            var decrypted = new MemoryStream();
            var target = new TargetParameters(decrypted);
            controller.Decrypt(source, target);
            // The new stream starts at position zero, so reading begins at the first byte.
            var zipStream = new MemoryStream(decrypted.ToArray());
            base.Open(zipStream);
        }
    }
}
