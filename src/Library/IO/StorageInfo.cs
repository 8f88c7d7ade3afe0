/*
 * Reports the total size and the free space of the drive or network share that holds a given path.
 * The constructor normalises the path and matches either a drive letter or a \\server\share
 * prefix. It then fills the properties from DriveInfo for a drive, or from the GetDiskFreeSpaceEx
 * helper for a share. Any other path shape throws.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Library.IO
{
    public class StorageInfo : Base
    {
        /// <summary>
        /// Group 1 captures one drive letter, and only when a colon follows it; (?i:...) makes the
        /// letter case-insensitive. Group 2 captures a UNC \\server\share prefix whose two names
        /// contain none of \ / : | &lt; &gt;.
        /// </summary>
        static readonly Regex mReStorageName = new Regex(@"^(?i:([A-Z])(?=:)|(\\\\[^\\/:\|<>]+\\[^\\/:\|<>]+))", RegexOptions.None);
        public StorageInfo(string fileName)
        {
            // Wildcards become dots first so that a pattern such as c:\logs\*.txt can pass through
            // Path.GetFullPath. A relative name is resolved against the current directory, so it
            // reports the current drive.
            var m = mReStorageName.Match(Path.GetFullPath(fileName.Replace("*", ".").Replace("?", ".")));
            if (m.Success)
            {
                var driveLetter = m.Groups[1].Value;
                var shareFolder = m.Groups[2].Value;
                // An empty group 1 means the share alternative matched.
                if (string.IsNullOrWhiteSpace(driveLetter))
                {
                    // A false result from the helper throws with the share path in the message, so
                    // no property is left half filled.
                    if (!Base.GetDiskFreeSpaceEx(shareFolder, out var available, out var total, out var totalFree))
                    {
                        throw new System.Exception("共有フォルダー情報の取得に失敗しました。 " + shareFolder);
                    }
                    Name = shareFolder;
                    Label = string.Empty;
                    Type = StorageType.ShareFolder;
                    TotalSize = (long)total;
                    TotalFreeSpace = (long)totalFree;
                    AvailableFreeSpace = (long)available;
                }
                else
                {
                    // The letter is upper-cased, so c:\x and C:\x give the same Name.
                    var info = new DriveInfo(driveLetter.ToUpper());
                    Name = driveLetter.ToUpper();
                    Label = info.VolumeLabel;
                    Type = StorageType.Drive;
                    TotalSize = info.TotalSize;
                    TotalFreeSpace = info.TotalFreeSpace;
                    AvailableFreeSpace = info.AvailableFreeSpace;
                }
            }
            else
            {
                throw new System.Exception("ストレージ情報の取得に失敗しました。 " + fileName);
            }
        }
        public string Name { get; internal set; }
        public string Label { get; internal set; }
        public StorageType Type { get; internal set; }
        public long TotalSize { get; internal set; }
        public long TotalFreeSpace { get; internal set; }
        public long AvailableFreeSpace { get; internal set; }
    }
}
