/*
 * Declares the Windows shell and kernel entry points, with the flag enums and sequential Unicode
 * structs they marshal, as protected members for derived classes to call. Each struct is passed by
 * ref so the native call can fill in or read its fields.
 */
using System.Runtime.InteropServices;

namespace Library.IO
{
    /// <summary>
    /// Folder, File, Path, StorageInfo の基底クラス。サブクラスが使う Windows API の宣言を持つ。
    /// </summary>
    public class Base
    {
        /// <summary>
        /// SHFileOperation の操作 (shellapi.h)
        /// </summary>
        protected enum FOFunc : uint
        {
            FO_DELETE = 0x0003,
        }

        /// <summary>
        /// SHFileOperation のフラグ FILEOP_FLAGS (shellapi.h)
        /// </summary>
        [Flags]
        protected enum FOFlags : ushort
        {
            FOF_SILENT = 0x0004,
            FOF_NOCONFIRMATION = 0x0010,
            /// <summary>
            /// Combined with FO_DELETE, this flag sends items to the Recycle Bin instead of
            /// removing them permanently.
            /// </summary>
            FOF_ALLOWUNDO = 0x0040,
            FOF_FILESONLY = 0x0080,
            FOF_NOCONFIRMMKDIR = 0x0200,
            FOF_NOERRORUI = 0x0400,
        }

        /// <summary>
        /// SHFILEOPSTRUCTW (shellapi.h)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public FOFunc wFunc;
            /// <summary>
            /// SHFileOperation reads this as a list ended by two null characters, so callers must
            /// append an extra '\0' to the path.
            /// </summary>
            public string pFrom;
            public string? pTo;
            public FOFlags fFlags;
            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL to keep the struct layout matching
            /// SHFILEOPSTRUCTW.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Returns 0 on success and an error code otherwise, so there is no SetLastError.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        protected static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        /// <summary>
        /// SHGetFileInfo のフラグ (shellapi.h)
        /// </summary>
        [Flags]
        protected enum SHGFI : uint
        {
            SHGFI_DISPLAYNAME = 0x000000200,
            SHGFI_TYPENAME = 0x000000400,
        }

        /// <summary>
        /// SHFILEINFOW (shellapi.h)
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// These fixed inline buffers set the struct size, which must match SHFILEINFOW for the
            /// cbFileInfo argument.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        protected static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);

        /// <summary>
        /// SetLastError lets callers read the failure reason with Marshal.GetLastWin32Error when
        /// this returns false.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        protected static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
    }
}
