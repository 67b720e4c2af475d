/*
 * Sends an email through the Simple MAPI MAPISendMail export of MAPI32.DLL by building the native
 * message layout by hand. SendMail copies each attachment path and each recipient into its own
 * unmanaged array with Marshal.StructureToPtr, links both arrays into a MapiMessage, and passes
 * that message to the native call with no session and no flags. A nonzero return code becomes an
 * exception. The finally block then walks the same arrays with the same stride, releasing the
 * marshalled strings and freeing each buffer, so any buffer that was allocated is released whether
 * the send succeeds or throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Veldetor.Core.Mail
{
    public class Mapi
    {
        #region Fields
        /// <summary>
        /// Fixed at IntPtr.Zero; SendMail passes the same zero value inline as its session handle
        /// rather than reading this field.
        /// </summary>
        public readonly IntPtr lhSessionNull = IntPtr.Zero;
        #endregion

        #region Constants
        /// <summary>
        /// Recipient class values for ulRecipClass; SendMail marks every recipient as MAPI_TO.
        /// </summary>
        private const uint MAPI_ORIG        = 0;
        private const uint MAPI_TO          = 1;
        private const uint MAPI_CC          = 2;
        private const uint MAPI_BCC         = 3;

        /// <summary>
        /// Message and logon flag bits, combinable with bitwise OR; SendMail passes 0, so none of
        /// them are set on the call.
        /// </summary>
        private const uint MAPI_UNREAD = 0x00000001;
        private const uint MAPI_RECEIPT_REQUESTED = 0x00000002;
        private const uint MAPI_SENT = 0x00000004;

        private const uint MAPI_LOGON_UI = 0x00000001;
        private const uint MAPI_PASSWORD_UI = 0x00020000;

        private const uint MAPI_NEW_SESSION     = 0x00000002;
        private const uint MAPI_FORCE_DOWNLOAD  = 0x00001000;
        private const uint MAPI_EXTENDED = 0x00000020;
        private const uint MAPI_DIALOG = 0x00000008;
        private const uint MAPI_UNREAD_ONLY     = 0x00000020;
        private const uint MAPI_OLE             = 0x00000001;
        private const uint MAPI_OLE_STATIC      = 0x00000002;
        private const uint MAPI_GUARANTEE_FIFO  = 0x00000100;
        private const uint MAPI_LONG_MSGID = 0x00004000;
        private const uint MAPI_PEEK = 0x00000080;
        private const uint MAPI_SUPPRESS_ATTACH = 0x00000800;
        private const uint MAPI_ENVELOPE_ONLY = 0x00000040;
        private const uint MAPI_BODY_AS_FILE = 0x00000200;
        private const uint MAPI_AB_NOMODIFY = 0x00000400;


        /// <summary>
        /// Return codes of the native call; only success (0) is tested, and any other value is
        /// reported by number, so these names serve for reading that number.
        /// </summary>
        private const uint MAPI_SUCCESS_SUCCESS = 0;
        private const uint MAPI_USER_ABORT = 1;
        /// <summary>
        /// The alias constants here and below share a value with the name they point at, so a code
        /// matches either name.
        /// </summary>
        private const uint MAPI_E_USER_ABORT = MAPI_USER_ABORT;
        private const uint MAPI_E_FAILURE = 2;
        private const uint MAPI_E_LOGON_FAILURE = 3;
        private const uint MAPI_E_LOGIN_FAILURE = MAPI_E_LOGON_FAILURE;
        private const uint MAPI_E_DISK_FULL = 4;
        private const uint MAPI_E_INSUFFICIENT_MEMORY = 5;
        private const uint MAPI_E_ACCESS_DENIED = 6;
        private const uint MAPI_E_TOO_MANY_SESSIONS = 8;
        private const uint MAPI_E_TOO_MANY_FILES = 9;
        private const uint MAPI_E_TOO_MANY_RECIPIENTS = 10;
        private const uint MAPI_E_ATTACHMENT_NOT_FOUND = 11;
        private const uint MAPI_E_ATTACHMENT_OPEN_FAILURE = 12;
        private const uint MAPI_E_ATTACHMENT_WRITE_FAILURE = 13;
        private const uint MAPI_E_UNKNOWN_RECIPIENT = 14;
        private const uint MAPI_E_BAD_RECIPTYPE = 15;
        private const uint MAPI_E_NO_MESSAGES = 16;
        private const uint MAPI_E_INVALID_MESSAGE = 17;
        private const uint MAPI_E_TEXT_TOO_LARGE = 18;
        private const uint MAPI_E_INVALID_SESSION = 19;
        private const uint MAPI_E_TYPE_NOT_SUPPORTED = 20;
        private const uint MAPI_E_AMBIGUOUS_RECIPIENT = 21;
        private const uint MAPI_E_AMBIG_RECIP = MAPI_E_AMBIGUOUS_RECIPIENT;
        private const uint MAPI_E_MESSAGE_IN_USE = 22;
        private const uint MAPI_E_NETWORK_FAILURE = 23;
        private const uint MAPI_E_INVALID_EDITFIELDS = 24;
        private const uint MAPI_E_INVALID_RECIPS = 25;
        private const uint MAPI_E_NOT_SUPPORTED = 26;
        #endregion

        #region Structure
        /// <summary>
        /// Sequential layout keeps the fields in declared order so the marshalled block matches the
        /// native struct; as a class it is passed to the native call by reference, which gives the
        /// native side a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class MapiMessage
        {
            public uint ulReserved;

            public string lpszSubject = string.Empty;

            public string lpszNoteText = string.Empty;

            public string lpszMessageType;

            /// <summary>
            /// Filled with the local time on a 12-hour clock ("hh") when the object is created;
            /// SendMail never changes it.
            /// </summary>
            public string lpszDateReceived = DateTime.Now.ToString("yyyy/MM/dd hh:mm");

            public string lpszConversationID = string.Empty;

            public uint flFlags;

            public IntPtr lpOriginator = IntPtr.Zero;

            /// <summary>
            /// Each count is paired with the pointer that follows it and must equal the number of
            /// entries written to that unmanaged array.
            /// </summary>
            public uint nRecipCount;
            public IntPtr lpRecips = IntPtr.Zero;

            public uint nFileCount;
            public IntPtr lpFiles = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class MapiFileDesc
        {
            public uint ulReserved;
            public uint flFlags;
            /// <summary>
            /// SendMail overwrites this default with 0x0000FFFF for every attachment it builds.
            /// </summary>
            public uint nPosition = 0xFFFFFFFF;

            public string lpszPathName    = string.Empty;

            public string lpszFileName    = string.Empty;

            public IntPtr lpFileType = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class MapiFileTagExt
        {
            /// <summary>
            /// Each byte count (cbTag, cbEncoding) gives the length of the buffer behind the
            /// pointer that follows it.
            /// </summary>
            public uint ulReserved;

            public uint cbTag;

            public IntPtr lpTag = IntPtr.Zero;

            public uint cbEncoding;

            public IntPtr lpEncoding = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class MapiRecipDesc
        {
            public uint ulReserved;
            public uint ulRecipClass;

            public string lpszName    = string.Empty;

            public string lpszAddress = string.Empty;

            public uint ulEIDSize;
            public IntPtr lpEntryID = IntPtr.Zero;
        }
        #endregion

        #region Externals
        /// <summary>
        /// CharSet.Ansi marshals the method's strings as ANSI; the uint result is a code that
        /// matches the error constants above.
        /// </summary>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        static extern UInt32 MAPISendMail(IntPtr lhSession,
            IntPtr ulUIParam,
            MapiMessage lpMessage,
            uint flFlags,
            uint ulReserved);
        #endregion

        public static void SendMail(string[] to, string subject, string message, string[] fileNames)
        {
            MapiMessage msg = new MapiMessage();
            // These sizes are the strides for stepping through the unmanaged arrays. In a 64-bit
            // process each descriptor takes 40 bytes: for MapiFileDesc, three uints make 12,
            // padding brings that to 16, and three pointers add 24. With two files the buffer is
            // 80 bytes and the second entry starts at offset 40.
            int iSzFileDesc = Marshal.SizeOf(typeof(MapiFileDesc));
            int iSzRecipDesc = Marshal.SizeOf(typeof(MapiRecipDesc));
            // Raw address cursor kept as a long so the stride can be added. It is reused for the
            // file array, the recipient array and both cleanup walks.
            long iPtr;
            try
            {

                // check for file attachments
                if (fileNames != null && fileNames.Length > 0)
                {
                    // initialize MapiFileDesc array
                    MapiFileDesc[] files = new MapiFileDesc[fileNames.Length];

                    // create buffer ...
                    msg.lpFiles = Marshal.AllocHGlobal(iSzFileDesc * files.Length);

                    // The count is set before any entry is written, and cleanup walks exactly this
                    // many entries.
                    msg.nFileCount = (uint)files.Length;
                    iPtr = (long)msg.lpFiles;

                    // iterate 
                    for (int i = 0; i < files.Length; i++)
                    {
                        files[i] = new MapiFileDesc();
                        files[i].lpszFileName = Path.GetFileName(fileNames[i]);
                        files[i].lpszPathName = fileNames[i];
                        files[i].nPosition = 0x0000FFFF;

                        // fDeleteOld is false because AllocHGlobal memory is uninitialized.
                        // StructureToPtr allocates unmanaged copies of the strings, and
                        // DestroyStructure in the finally block releases them.
                        Marshal.StructureToPtr(files[i], (IntPtr)iPtr, false);

                        iPtr += iSzFileDesc;
                    }
                }

                // check for recipients ...
                if (to != null && to.Length > 0)
                {
                    MapiRecipDesc[] recipDesc = new MapiRecipDesc[to.Length];
                    msg.lpRecips = Marshal.AllocHGlobal(iSzRecipDesc * recipDesc.Length);
                    msg.nRecipCount = (uint)recipDesc.Length;

                    iPtr = (long)msg.lpRecips;

                    for (int i = 0; i < recipDesc.Length; i++)
                    {
                        recipDesc[i] = new MapiRecipDesc();
                        // The same text is used as both display name and address for each
                        // recipient.
                        recipDesc[i].lpszAddress = to[i];
                        recipDesc[i].lpszName = to[i];
                        recipDesc[i].ulRecipClass = MAPI_TO;
                        Marshal.StructureToPtr(recipDesc[i], (IntPtr)iPtr, false);

                        iPtr += iSzRecipDesc;
                    }
                }

                // assign all parameters ...
                msg.lpszNoteText = message;
                msg.lpszSubject = subject;

                // A null session and zero flags mean neither MAPI_LOGON_UI nor MAPI_DIALOG is
                // requested. The message object is passed directly, and its lpFiles and lpRecips
                // point at the buffers built above.
                uint errorNum = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, 0, 0);

                if (errorNum != MAPI_SUCCESS_SUCCESS)
                {
                    // The raw code is put into the message text. For example, 14 matches
                    // MAPI_E_UNKNOWN_RECIPIENT among the constants above.
                    throw new ApplicationException("Error sending mail: " + errorNum);
                }
            }
            finally
            {
                // Each buffer is cleaned up in its own try block, so a failure while releasing
                // files does not skip the recipients. The empty catch keeps a cleanup error from
                // replacing an exception raised by the send.
                try
                {
                    if (msg.lpFiles != IntPtr.Zero)
                    {
                        iPtr = (long)msg.lpFiles;
                        for (int i = 0; i < (int)msg.nFileCount; i++)
                        {
                            // Releases the strings allocated for this entry; this must come before
                            // FreeHGlobal, because the buffer holds the only pointers to them.
                            Marshal.DestroyStructure((IntPtr)iPtr, typeof(MapiFileDesc));
                            iPtr += iSzFileDesc;
                        }

                        Marshal.FreeHGlobal(msg.lpFiles);
                    }
                }
                catch
                {
                }

                try
                {
                    if (msg.lpRecips != IntPtr.Zero)
                    {
                        iPtr = (long)msg.lpRecips;
                        for (int i = 0; i < (int)msg.nRecipCount; i++)
                        {
                            Marshal.DestroyStructure((IntPtr)iPtr, typeof(MapiRecipDesc));
                            iPtr += iSzRecipDesc;
                        }
                        Marshal.FreeHGlobal(msg.lpRecips);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
