/*
 * Round-trips data through the compression, storage and string encryption helpers, using
 * repetitive ASCII text of exact length so compression shrinks it and the size thresholds can be
 * hit byte for byte. It also checks which inputs come back as the same array and how the two
 * encrypted forms are told apart by their leading bytes.
 */
using System.IO;
using System.Linq;
using System.Text;
using Veldetor.Core;
using Veldetor.Core.Security.Cryptography;
using Xunit;

namespace Veldetor.Core.Tests.Utilities
{
    public class CompressionTests
    {
        static byte[] Text(int length)
        {
            // Repeats the 18-character phrase enough times and cuts it: 5000 needs 5000 / 18 + 1 =
            // 278 repeats, 5004 characters, cut to 5000.
            return Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("Veldetor compress ", length / 18 + 1)).Substring(0, length));
        }

        [Fact]
        public void CompressUtils_RoundTrips_AndIntelliKeepsSmallData()
        {
            byte[] data = Text(5000);
            byte[] packed = CompressUtils.Compress(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, CompressUtils.Decompress(packed));

            // The default threshold of 2048 bytes is inclusive.
            byte[] small = Text(2047);
            // Below the threshold the same array comes back in both directions, not a copy.
            Assert.Same(small, CompressUtils.IntelliCompress(small));
            Assert.Same(small, CompressUtils.IntelliDecompress(small));
            byte[] large = Text(2048);
            byte[] largePacked = CompressUtils.IntelliCompress(large);
            // At 2048 bytes the output starts with the gzip signature bytes.
            Assert.Equal(new byte[] { 31, 139 }, largePacked.Take(2));
            Assert.Equal(large, CompressUtils.IntelliDecompress(largePacked));
        }

        [Fact]
        public void StorageUtils_RoundTrips_PlainIntelliAndEncrypted()
        {
            byte[] data = Text(3000);
            Assert.Equal(data, StorageUtils.Decompress(StorageUtils.Compress(data)));

            // Below the 1024 byte threshold data stays as it is, unless it starts like gzip data.
            byte[] small = Text(1000);
            Assert.Same(small, StorageUtils.IntelliCompress(small));
            byte[] gzipLike = new byte[] { 0x1F, 0x8B, 1, 2, 3 };
            // Small gzip-like input is compressed anyway, so decompressing can't mistake it for
            // packed data.
            Assert.NotSame(gzipLike, StorageUtils.IntelliCompress(gzipLike));
            Assert.Equal(gzipLike, StorageUtils.IntelliDecompress(StorageUtils.IntelliCompress(gzipLike)));
            byte[] intelli = StorageUtils.IntelliCompress(data);
            Assert.True(intelli.Length < data.Length);
            Assert.Equal(data, StorageUtils.IntelliDecompress(intelli));

            byte[] soft = StorageUtils.EncryptAndCompress(data);
            byte[] hard = StorageUtils.EncryptAndCompressHard(data);
            Assert.Equal(new byte[] { 0x10, 0x11 }, soft.Take(2));
            // The two encryption levels differ in their second leading byte, and
            // DecryptAndDecompress reads both.
            Assert.Equal(new byte[] { 0x10, 0x10 }, hard.Take(2));
            Assert.Equal(data, StorageUtils.DecryptAndDecompress(soft));
            Assert.Equal(data, StorageUtils.DecryptAndDecompress(hard));

            // Unencrypted data: plain bytes come back as they are, gzip data decompressed.
            Assert.Same(small, StorageUtils.DecryptAndDecompress(small));
            Assert.Equal(data, StorageUtils.DecryptAndDecompress(intelli));
            // Encrypted data that cannot be read comes back unchanged.
            byte[] broken = soft.Take(40).ToArray();
            Assert.Same(broken, StorageUtils.DecryptAndDecompress(broken));
        }

        [Fact]
        public void CryptoUtils_CryptsAndDecryptsStrings()
        {
            string text = "Geheim wachtwoord \u00e9\u00e8 \u20ac";
            string crypted = CryptoUtils.CryptString(text);
            Assert.NotEqual(text, crypted);
            // The decoded bytes come in whole 16-byte blocks.
            Assert.Equal(0, System.Convert.FromBase64String(crypted).Length % 16);
            Assert.Equal(text, CryptoUtils.DeCryptString(crypted));
            // An empty string round-trips to an empty string.
            Assert.Equal(string.Empty, CryptoUtils.DeCryptString(CryptoUtils.CryptString(string.Empty)));
        }
    }
}
