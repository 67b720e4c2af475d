/*
 * Converts byte arrays to and from stored forms: plain, gzip-compressed, or compressed and then
 * encrypted behind a two-byte marker and an IV. The encrypt methods write marker, IV and an
 * encrypted gzip stream. DecryptAndDecompress reads the first two bytes to pick the matching key
 * and otherwise falls back to IntelliDecompress, which inflates gzip data and returns anything
 * else unchanged. IntelliCompress follows the IntelliSize threshold that the static constructor
 * reads once from an application setting, while Compress and Decompress apply gzip
 * unconditionally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using Veldetor.Core;
using GZipInputStream = ICSharpCode.SharpZipLib.GZip.GZipInputStream;
using GZipOutputStream = ICSharpCode.SharpZipLib.GZip.GZipOutputStream;
using Veldetor.Core.Security.Cryptography;

namespace Veldetor.Core {
    public class StorageUtils {

        #region compression

        /// <summary>
        /// Fallback threshold in bytes, also used as the smallest copy buffer size during
        /// decryption.
        /// </summary>
        private const int INTELLI_SIZE_DEFAULT = 1024;

        /// <summary>
        /// A negative value turns IntelliCompress off and 0 makes it compress everything.
        /// Otherwise, inputs shorter than this many bytes are returned as they are unless they
        /// begin with the GZIP_MAGIC bytes.
        /// </summary>
        private static int IntelliSize = INTELLI_SIZE_DEFAULT;

        /// <summary>
        /// Compared with the first two bytes of an array to tell gzip data from anything else.
        /// </summary>
        private static readonly byte[] GZIP_MAGIC = { 0x1F, 0x8b };

        /// <summary>
        /// Marker written first by EncryptAndCompressHard and used by DecryptAndDecompress to
        /// select KEY256; ENCRYPT_MAGIC_128 does the same for KEY128.
        /// </summary>
        private static readonly byte[] ENCRYPT_MAGIC_256 = { 0x10, 0x10 };

        private static readonly byte[] ENCRYPT_MAGIC_128 = { 0x10, 0x11 };

        /// <summary>
        /// Runs once before the class is first used, so later changes to the setting have no effect
        /// in the same process. A missing or empty value gives 1024; off, no or -1 give -1,
        /// ignoring case. 500, or any negative other than -1, gives 0; 4096 stays 4096; unparsable
        /// text such as abc gives 1024.
        /// </summary>
        static StorageUtils() {
            // read the app settings config for intelliZip
            string sizeStr = TelraraApp.Config.AppSettings("Veldetor.Compress.IntelliSize");

            // don't use, use the default...
            if(null == sizeStr || 0 == sizeStr.Length) {
                IntelliSize = INTELLI_SIZE_DEFAULT;
                Trace.WriteLine("Compression: Used default: " + IntelliSize.ToString());
                return;
            }

            // turn off
            sizeStr = sizeStr.Trim().ToLower();
            if("-1" == sizeStr || "off" == sizeStr || "no" == sizeStr) {
                IntelliSize = -1;
                Trace.WriteLine("Compression: Turned off");
                return;
            }

            try {
                IntelliSize = int.Parse(sizeStr);
                if(IntelliSize < INTELLI_SIZE_DEFAULT) {
                    Trace.WriteLineIf(0 == IntelliSize, "Compression: All data will be compressed");
                    Trace.WriteLineIf((IntelliSize > 0), "Compression: All data will be compressed. IntelliSize set lower as minimum (1024 bytes)");
                    IntelliSize = 0;
                } else
                    Trace.WriteLine("Compression: IntelliSize set, compression starts at " + IntelliSize.ToString() + " bytes");
            } catch {
                Trace.WriteLine("Warning: Compression: Unable to parse: " + sizeStr);
                IntelliSize = INTELLI_SIZE_DEFAULT;
                Trace.WriteLine("Compression: IntelliSize set to default, compression starts at " + IntelliSize.ToString() + " bytes");
            } // catch
        }

        private StorageUtils() {
        }

        private static readonly byte[] KEY256 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private static readonly byte[] KEY128 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Output is the marker bytes, then the IV, then the gzip stream encrypted with key.
        /// DecryptAndDecompress reads back exactly 16 IV bytes after the marker, so the generated
        /// IV has to be that long.
        /// </summary>
        private static byte[] EncryptAndCompressInternal(byte[] data, byte[] key, byte[] magic) {
            using(MemoryStream outStream = new MemoryStream()) {
                // write the magic
                outStream.Write(magic, 0, magic.Length);

                // write the IV
                byte[] IV = CryptoUtils.GenerateIV();
                outStream.Write(IV, 0, IV.Length);

                // write the encrypted and compressed data till the end
                using(CryptedStream encryptor = new CryptedStream(outStream, FileAccess.Write, key, IV))
                using(GZipOutputStream compressor = new GZipOutputStream(encryptor)) {
                    compressor.Write(data, 0, data.Length);
                    compressor.Finish();
                }

                outStream.Flush();
                byte[] outData = outStream.ToArray();
                return outData;
            } // using
        }

        public static byte[] EncryptAndCompress(byte[] data) {
            // Marker and key go together: output beginning with ENCRYPT_MAGIC_128 is how
            // DecryptAndDecompress later selects KEY128.
            return EncryptAndCompressInternal(data, KEY128, ENCRYPT_MAGIC_128);
        } // EncryptAndCompress

        public static byte[] EncryptAndCompressHard(byte[] data) {
            return EncryptAndCompressInternal(data, KEY256, ENCRYPT_MAGIC_256);
        } // EncryptAndCompressHard

        public static byte[] DecryptAndDecompress(byte[] data) {
            // Fewer than two bytes cannot hold a marker and are returned as given; a null array
            // throws on Length.
            if(data.Length < 2)
                return data;

            bool encrypted = false;
            byte[] key = KEY128;
            // Data matching neither marker is not treated as encrypted and goes to
            // IntelliDecompress at the end.
            if(data[0] == ENCRYPT_MAGIC_128[0] && data[1] == ENCRYPT_MAGIC_128[1])
                encrypted = true;
            else if(data[0] == ENCRYPT_MAGIC_256[0] && data[1] == ENCRYPT_MAGIC_256[1]) {
                encrypted = true;
                key = KEY256;
            }

            if(encrypted) {
                try {
                    using(MemoryStream inStream = new MemoryStream(data)) {
                        // Skips the two marker bytes so the IV is read from the right offset;
                        // input too short to hold a whole IV is returned unchanged.
                        inStream.Position = 2;

                        byte[] IV = new byte[16];
                        if(inStream.Read(IV, 0, IV.Length) != IV.Length) {
                            return data;
                        }

                        // to len = 80-90% compression rate
                        using(MemoryStream tempDecompress = new MemoryStream()) {
                            using(CryptedStream decryptor = new CryptedStream(inStream, FileAccess.Read, key, IV)) {
                                // Buffer is twice the input length, capped at 81920 and raised to
                                // at least 1024: a 300-byte input uses 1024, and a 50000-byte
                                // input uses 81920.
                                int bufSize = Math.Max(Math.Min(data.Length * 2, 81920), INTELLI_SIZE_DEFAULT);
                                decryptor.CopyTo(tempDecompress, bufSize);
                                tempDecompress.Position = 0;

                                // to size = 80-90% compression rate
                                using(MemoryStream outStream = new MemoryStream()) {
                                    using(GZipInputStream decompressor = new GZipInputStream(tempDecompress)) {
                                        // Same clamp with three times the input length, so a
                                        // 2000-byte input uses 6000.
                                        bufSize = Math.Max(Math.Min(data.Length * 3, 81920), INTELLI_SIZE_DEFAULT);
                                        decompressor.CopyTo(outStream, bufSize);

                                        byte[] outData = outStream.ToArray();
                                        return outData;
                                    } // using

                                } // using

                            } // using 

                        } // using

                    } // using

                } catch {
                    // Any exception while decrypting or inflating returns the input array as it
                    // was, so callers get the same result as for data that needed no decoding.
                    return data;
                } // catch

            } // if

            return IntelliDecompress(data);

        } // DecryptAndDecompress

        /// <summary>
        /// Unlike Compress, this can return the very array it was given rather than a new one.
        /// </summary>
        public static byte[] IntelliCompress(byte[] data) {
            if(IntelliSize < 0)
                return data;

            if(data.Length < 2)
                return data;

            if(data.Length < IntelliSize) {
                if(data[0] != GZIP_MAGIC[0] || data[1] != GZIP_MAGIC[1])
                    return data;
            }

            using(MemoryStream outStream = new MemoryStream()) {
                using(GZipOutputStream compressor = new GZipOutputStream(outStream)) {
                    compressor.Write(data, 0, data.Length);
                    compressor.Finish();
                }

                byte[] outData = outStream.ToArray();
                return outData;
            } // using

        } // IntelliCompress

        /// <summary>
        /// Always compresses, regardless of IntelliSize or existing headers, and always returns a
        /// new array.
        /// </summary>
        public static byte[] Compress(byte[] data) {
            using(MemoryStream outStream = new MemoryStream()) {
                using(GZipOutputStream compressor = new GZipOutputStream(outStream)) {
                    compressor.Write(data, 0, data.Length);
                    compressor.Finish();
                }

                byte[] outData = outStream.ToArray();
                return outData;
            } // using

        } // Compress

        public static byte[] IntelliDecompress(byte[] data) {
            // Arrays shorter than two bytes or not starting with GZIP_MAGIC are returned
            // unchanged, so plain data passes through.
            if(data.Length < 2)
                return data;

            if(data[0] != GZIP_MAGIC[0] || data[1] != GZIP_MAGIC[1])
                return data;

            // to size = 80-90% compression rate
            using(MemoryStream inStream = new MemoryStream(data)) {
                using(MemoryStream outStream = new MemoryStream()) {
                    using(GZipInputStream decompressor = new GZipInputStream(inStream)) {
                        int l = 0;
                        byte[] buffer = new byte[2048];
                        do {
                            // Reads in 2048-byte chunks until Read returns 0; the last Write then
                            // copies zero bytes.
                            l = decompressor.Read(buffer, 0, buffer.Length);
                            outStream.Write(buffer, 0, l);
                        } while(l > 0);

                        byte[] outData = outStream.ToArray();
                        return outData;
                    } // using

                } // using

            } // using

        } // IntelliDecompress

        /// <summary>
        /// There is no GZIP_MAGIC check here, so unlike IntelliDecompress, non-gzip input is not
        /// passed through unchanged.
        /// </summary>
        public static byte[] Decompress(byte[] data) {
            using(MemoryStream inStream = new MemoryStream(data)) {
                using(MemoryStream outStream = new MemoryStream()) {
                    using(GZipInputStream decompressor = new GZipInputStream(inStream)) {
                        int l = 0;
                        byte[] buffer = new byte[2048];
                        do {
                            l = decompressor.Read(buffer, 0, buffer.Length);
                            outStream.Write(buffer, 0, l);
                        } while(l > 0);

                        byte[] outData = outStream.ToArray();
                        return outData;
                    } // using

                } // using

            } // using

        } // Decompress

        #endregion
    }

}
