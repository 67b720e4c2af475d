/*
 * Wraps the Windows shell's SHGetFileInfo to get the icon the shell shows for a file path, as a
 * managed Icon or Bitmap in small or large size. Each call asks the shell for a new icon handle,
 * clones it into a managed Icon and destroys the native handle, so callers own and should dispose
 * what they get.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Veldetor.Core
{
    public static class FileIcon
    {
        #region Files

        /// <summary>
        /// Field order and the fixed 260 and 80 character buffers must match the native structure
        /// that SHGetFileInfo fills; CharSet.Auto picks the character width of those strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        [DllImport("shell32.dll")]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes,
            ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);
        /// <summary>
        /// SHGFI_ICON makes the shell put an icon handle in hIcon; SHGFI_SMALLICON is ORed in to
        /// get the small size instead.
        /// </summary>
        private const uint SHGFI_ICON = 0x000000100;
        private const uint SHGFI_LARGEICON = 0x000000000;
        private const uint SHGFI_SMALLICON = 0x000000001;

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        #endregion

        /// <summary>
        /// The size flag is ORed into SHGFI_ICON. SHGFI_LARGEICON is 0, so the large icon is the
        /// default. The icon is a copy, so the shell's handle is destroyed here.
        /// </summary>
        private static Icon GetIcon(string fileName, uint size)
        {
            SHFILEINFO info = new SHFILEINFO();

            SHGetFileInfo(fileName, 0, ref info, (uint)Marshal.SizeOf(info),
                SHGFI_ICON | size);
            Icon icon = (Icon)System.Drawing.Icon.FromHandle(info.hIcon).Clone();
            DestroyIcon(info.hIcon);
            return icon;
        }
        public static Icon SmallIcon(string fileName)
        {
            return GetIcon(fileName, SHGFI_SMALLICON);
        }
        public static Icon LargeIcon(string fileName)
        {
            return GetIcon(fileName, SHGFI_LARGEICON);
        }

        public static Image SmallImage(string fileName)
        {
            using (Icon icn = GetIcon(fileName, SHGFI_SMALLICON))
            {
                // ToBitmap makes a separate bitmap, so the icon can be disposed when the using
                // block ends while the bitmap is returned.
                return icn.ToBitmap();
            }
        }

        public static Image LargeImage(string fileName)
        {
            using (Icon icn = GetIcon(fileName, SHGFI_LARGEICON))
            {
                return icn.ToBitmap();
            }
        }
    }
}
