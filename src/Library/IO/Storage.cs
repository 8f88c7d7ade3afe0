/*
 * Declares bit flags for search options that callers combine with |, and an enum that tells drives
 * from shared folders as Explorer shows them.
 */
using System;
using System.IO;

namespace Library.IO
{
    /// <summary>
    /// 探索オプション
    /// </summary>
    [Flags]
    public enum SearchOption
    {
        /// <summary>
        /// TopFolderOnly is zero, so it is what results when the AllFolders bit is not set.
        /// </summary>
        TopFolderOnly = 0,
        AllFolders = 1,

        TargetFile = 2,
        TargetFolder = 4,

        EnableMultiPattern = 8,
        IgnoreErrors = 16,
    }
    /// <summary>
    /// エクスプローラーに表示されるドライブ種別
    /// </summary>
    public enum StorageType
    {
        Drive=0,
        ShareFolder=1,
    }
}
