/*
 * Gzip-compresses and decompresses byte arrays with SharpZipLib. The static constructor reads a
 * size threshold from appSettings once. IntelliCompress leaves arrays shorter than that threshold
 * uncompressed. IntelliDecompress inflates only arrays whose first two bytes match GZIP_MAGIC, so
 * the pair can round-trip a mix of compressed and raw payloads.
 */
using System;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.GZip;

namespace Veldetor.Core {
  public class CompressUtils {
    private const int INTELLI_SIZE_DEFAULT = 1024 * 2;
    /// <summary>
    /// Minimum length in bytes for IntelliCompress to compress: -1 disables compression and 0
    /// compresses everything.
    /// </summary>
    private static int IntelliSize = INTELLI_SIZE_DEFAULT;
    /// <summary>
    /// Compared with an input's first two bytes to decide whether IntelliDecompress treats it as
    /// gzip.
    /// </summary>
    private static readonly byte[] GZIP_MAGIC = { 31, 139 };

    static CompressUtils() {
      string tmp = System.Configuration.ConfigurationManager.AppSettings.Get("Veldetor.Compress.IntelliSize");
      if ((tmp == null) || (tmp.Length == 0)) {
        IntelliSize = INTELLI_SIZE_DEFAULT;
        Trace.WriteLine("Compression: Used default: " + IntelliSize.ToString());

      } else {
        // Trimmed and lowercased so that " OFF " and "Off" match the disable words.
        tmp = tmp.Trim().ToLower();
        if ((tmp == "-1") || (tmp == "off") || (tmp == "no")) {
          IntelliSize = -1;
          Trace.WriteLine("Compression: Turned off");
        } else {
          try {
            IntelliSize = int.Parse(tmp);
            // Any parsed value below 1024, including negatives other than the literal "-1",
            // becomes 0; for example, "500" or "-5" makes every array compressed.
            if (IntelliSize < 1024) {
              Trace.WriteLineIf(IntelliSize == 0, "Compression: All data will be compressed");
              Trace.WriteLineIf(IntelliSize > 0, "Compression: All data will be compressed. IntelliSize set lower as minimum (1024 bytes)");
              IntelliSize = 0;
            } else {
              Trace.WriteLine("Compression: IntelliSize set, compression starts at " + IntelliSize.ToString() + " bytes");
            }
          }
          catch {
            Trace.WriteLine("Warning: Compression: Unable to parse: " + tmp);
            IntelliSize = INTELLI_SIZE_DEFAULT;
            Trace.WriteLine("Compression: IntelliSize set to default, compression starts at " + IntelliSize.ToString() + " bytes");
          }
        }

      }
    }

    private CompressUtils() {
    }

    public static byte[] IntelliCompress(byte[] data) {
      // With the default 2048, a 1000-byte array is returned as the same instance, while a
      // 2048-byte one is compressed.
      if ((IntelliSize < 0) || (data.Length < IntelliSize)) {
        return data;
      }
      using (MemoryStream memStreamOut = new MemoryStream()) {
        using (GZipOutputStream outStream = new GZipOutputStream(memStreamOut)) {
          outStream.Write(data, 0, data.Length);
          // Finish writes the remaining deflate output and the gzip trailer into memStreamOut
          // before its bytes are copied; MemoryStream.ToArray still works after the stream is
          // closed.
          outStream.Finish();
        }
        return memStreamOut.ToArray();
      }
    }

    /// <summary>
    /// Compresses regardless of IntelliSize; either Decompress or IntelliDecompress can read the
    /// result back.
    /// </summary>
    public static byte[] Compress(byte[] data) {
      using (MemoryStream memStreamOut = new MemoryStream()) {
        using (GZipOutputStream outStream = new GZipOutputStream(memStreamOut)) {
          outStream.Write(data, 0, data.Length);
          outStream.Finish();
        }
        return memStreamOut.ToArray();
      }
    }

    public static byte[] IntelliDecompress(byte[] data) {
      // Arrays of 0 or 1 byte cannot hold the two-byte check and are returned unchanged.
      if (data.Length < 2) {
        return data;
      }
      if ((data[0] != GZIP_MAGIC[0]) || (data[1] != GZIP_MAGIC[1])) {
        return data;
      }
      using (MemoryStream memStreamIn = new MemoryStream(data)) {
        using (MemoryStream memStreamOut = new MemoryStream()) {
          using (GZipInputStream inStream = new GZipInputStream(memStreamIn)) {
            int read = 0;
            byte[] temp = new byte[INTELLI_SIZE_DEFAULT];
            // Copies in 2048-byte chunks until Read returns 0; that last zero-length Write adds
            // nothing.
            do {
              read = inStream.Read(temp, 0, temp.Length);
              memStreamOut.Write(temp, 0, read);
            } while (read > 0);
            return memStreamOut.ToArray();
          }
        }
      }
    }

    /// <summary>
    /// Assumes gzip input, with no header check.
    /// </summary>
    public static byte[] Decompress(byte[] data) {
      using (MemoryStream memStreamIn = new MemoryStream(data)) {
        using (MemoryStream memStreamOut = new MemoryStream()) {
          using (GZipInputStream inStream = new GZipInputStream(memStreamIn)) {
            int read = 0;
            byte[] temp = new byte[INTELLI_SIZE_DEFAULT];
            do {
              read = inStream.Read(temp, 0, temp.Length);
              memStreamOut.Write(temp, 0, read);
            } while (read > 0);
            return memStreamOut.ToArray();
          }
        }
      }
    }

  }
}
