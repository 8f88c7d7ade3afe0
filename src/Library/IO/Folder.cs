/*
 * Deletes folders, either directly with retries or through the Windows shell, and lists files that
 * match a pattern. The path-only EnumerateFiles splits a wildcard path into a folder and a
 * pattern, then calls the core overload. The core overload lazily walks
 * System.IO.Directory.EnumerateFiles and stops once the Cancel object's Request turns true. The
 * collection overload chains the results for each path, and the GetFiles overloads only forward to
 * the matching EnumerateFiles. Because enumeration is deferred, no file system access or exception
 * happens until the caller starts iterating.
 */
using System.Collections.Generic;

namespace Library.IO
{
    /// <summary>
    /// Folderクラス。フォルダーからファイルの情報やディレクトリ一覧を取得するメソッドなどが含まれます。
    /// </summary>
    public class Folder : Base
    {
        /// <summary>
        /// C#標準のDirectory.Deleteのリトライを実装したバージョンです。
        /// ウィルスチェック等でアクセスできないるときにリトライをおこないアクセスできない問題を解消します。
        /// 例外の発生時はリトライし、リトライに失敗した場合はthrowします。
        /// </summary>
        /// <param name="sourceFolderName">フォルダーへのパス</param>
        public static void Delete(string sourceFolderName)
        {
            // Holds the exception from the most recent failed attempt, since each failure
            // overwrites it. The final error message can then name its type and text.
            System.Exception? exceptionTemp = null;

            // The delegate catches every exception itself and turns the outcome into a bool, so
            // Standard.Retry sees only true for success and false for failure.
            var result = Standard.Retry(() =>
            {
                try
                {
                    // The recursive flag is true, so the folder is removed with all its files and
                    // subfolders.
                    System.IO.Directory.Delete(sourceFolderName, true);
                }
                catch (System.Exception ex)
                {
                    exceptionTemp = ex;
                    return false;
                }

                return true;
            });

            // The thrown exception only copies the last exception's type name and message into its
            // text; it does not attach that exception as the inner exception.
            if (result == false)
            {
                throw new System.Exception($"フォルダーの削除リトライに失敗しました。 {sourceFolderName} ({exceptionTemp?.GetType().FullName}: {exceptionTemp?.Message})");
            }
        }

        /// <summary>
        /// 指定したフォルダーをごみ箱に送る(ファイル削除も対応
        /// </summary>
        /// <param name="handle">このウィンドウを親にした確認ダイアログ表示</param>
        /// <param name="sourceFolderName">フォルダーへのパス</param>
        /// <param name="allowUndo">true:ごみ箱に送る false:完全に削除する</param>
        public static void Remove(System.IntPtr handle, string sourceFolderName, bool allowUndo = true)
        {
            // These flags suppress the progress UI, confirmation prompts and error dialogs, so the
            // shell call runs without user interaction even when a window handle is given.
            FOFlags flags = FOFlags.FOF_SILENT | FOFlags.FOF_NOCONFIRMATION | FOFlags.FOF_NOCONFIRMMKDIR | FOFlags.FOF_NOERRORUI;

            if (allowUndo)
            {
                flags |= FOFlags.FOF_ALLOWUNDO; // ゴミ箱に送る、ただ、ファイル名が長いと失敗する
            }

            // pFrom is a list of paths ended by a double null character, so the appended "\0"
            // closes the list after the single path.
            SHFILEOPSTRUCT shf = new SHFILEOPSTRUCT
            {
                hwnd = handle,
                wFunc = FOFunc.FO_DELETE,
                pFrom = sourceFolderName + "\0",
                pTo = null,
                fFlags = flags,
                fAnyOperationsAborted = false,
                hNameMappings = System.IntPtr.Zero,
                lpszProgressTitle = "Remove Folder"
            };

            // SHFileOperation returns non-zero on failure. fAnyOperationsAborted is not inspected,
            // so a cancelled operation that returns zero is not reported.
            if (SHFileOperation(ref shf) != 0)
            {
                throw new System.Exception($"Windows API SHFileOperation でエラーが発生しました。指定されたファイルやフォルダーが存在しない。指定されたファイルやフォルダーに対するアクセス権が無い。指定されたフォルダーをカレントフォルダーにしているプロセスが存在する。指定されたファイルをオープンしているプロセスが存在する。などが考えられます。 {sourceFolderName}");
            }
        }

        /// <summary>
        /// 指定したフォルダーをごみ箱に送る(ファイル削除も対応
        /// </summary>
        /// <param name="sourceFileName">フォルダーへのパス</param>
        /// <param name="allowUndo">true:ごみ箱に送る false:完全に削除する</param>
        public static void Remove(string sourceFileName, bool allowUndo = true)
        {
            // A zero handle passes no owner window to the shell operation.
            Remove(System.IntPtr.Zero, sourceFileName, allowUndo);
        }

        /// <summary>
        /// フォルダー下のファイルを検索して列挙する。列挙を止めたい場合はキャンセルトークンでCancelする。
        /// </summary>
        /// <param name="path">ファイルを検索するフォルダー</param>
        /// <param name="searchPattern">探すファイルの条件</param>
        /// <param name="searchOption">探すファイルの条件</param>
        /// <param name="cancel">処理の中止を外部から指示する場合Cancelされたオブジェクトを設定</param>
        /// <exception cref="System.UnauthorizedAccessException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.IO.PathTooLongException"></exception>
        /// <exception cref="System.IO.DirectoryNotFoundException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        /// <exception cref="System.Security.SecurityException"></exception>
        /// <returns>条件に一致するファイルへのパス</returns>
        public static System.Collections.Generic.IEnumerable<string> EnumerateFiles(string path, string searchPattern, System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly, Cancel? cancel = null)
        {
            // A fresh Cancel replaces a null argument, so the loop below can read Request without
            // a null test.
            if (cancel == null)
            {
                cancel = new Cancel();
            }

            // Results pass through identityFuncString unchanged, unless the search falls back to
            // the current folder below.
            System.Func<string, string> identityFuncString = (fileName) => fileName;
            System.Func<string, string> getRelativePath = (fileName) => fileName.Substring(2); // 先頭の ".\" を取り除く
            var returnFileNameMethod = identityFuncString;

            // An empty or whitespace path searches the current folder ".". The framework then
            // returns names such as ".\a.txt", which getRelativePath cuts to "a.txt". With a
            // recursive search, ".\sub\b.txt" becomes "sub\b.txt".
            if (string.IsNullOrWhiteSpace(path))
            {
                path = ".";
                returnFileNameMethod = getRelativePath;
            }

            // Errors from the framework call, such as a missing folder or denied access, surface
            // when the caller first iterates, not when this method is called.
            foreach (var fileName in System.IO.Directory.EnumerateFiles(path, searchPattern, searchOption))
            {
                // Cancellation is checked before each result is yielded. A request made during
                // iteration takes effect at the next item, and that item is not returned.
                if (cancel.Request)
                {
                    break;
                }

                yield return returnFileNameMethod(fileName);
            }
        }

        /// <summary>
        /// パスを解析してGetFilesの引数にしてファイルを検索して列挙する。列挙を止めたい場合はキャンセルトークンでCancelする。
        /// </summary>
        /// <param name="path">検索する条件を含むパス</param>
        /// <param name="searchOption">探すフォルダー、ファイルの条件</param>
        /// <param name="cancel">処理の中止を外部から指示する場合Cancelされたオブジェクトを設定</param>
        /// <returns>条件に一致するファイルへのパス</returns>
        public static System.Collections.Generic.IEnumerable<string> EnumerateFiles(string path, System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly, Cancel? cancel = null)
        {
            // By default the whole path is treated as a folder, and every file in it matches "*".
            string folder = path;
            string searchPattern = "*";

            // A path that is not an existing folder is split into its parent and its last segment,
            // which becomes the pattern. For example, "C:\logs\*.txt" searches "C:\logs" for
            // "*.txt". A bare "*.csv" has an empty parent, so the core overload searches the
            // current folder and strips ".\".
            if (!System.IO.Directory.Exists(path) && !string.IsNullOrWhiteSpace(path))
            {
                folder = System.IO.Path.GetDirectoryName(path)!;
                searchPattern = System.IO.Path.GetFileName(path);
            }

            return EnumerateFiles(folder, searchPattern, searchOption, cancel);
        }

        /// <summary>
        /// IEnumerableに入っているパスを解析してGetFilesの引数にしてファイルを検索して列挙する。列挙を止めたい場合はキャンセルトークンでCancelする。
        /// </summary>
        /// <param name="paths">検索する条件を含むパスが入ったIEnumerable</param>
        /// <param name="searchOption">探すフォルダー、ファイルの条件</param>
        /// <param name="cancel">処理の中止を外部から指示する場合Cancelされたオブジェクトを設定</param>
        /// <returns>条件に一致するファイルへのパス</returns>
        public static System.Collections.Generic.IEnumerable<string> EnumerateFiles(System.Collections.Generic.IEnumerable<string> paths, System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly, Cancel? cancel = null)
        {
            // The same Cancel object is passed to the enumeration for every path, and the paths
            // are processed in the order given.
            foreach (var path in paths)
            {
                foreach (var filePath in EnumerateFiles(path, searchOption, cancel))
                {
                    yield return filePath;
                }
            }
        }

        /// <summary>
        /// フォルダー下のファイルを検索してGetFilesで取得する。
        /// </summary>
        /// <param name="path">ファイルを検索するフォルダー</param>
        /// <param name="searchPattern">探すファイルの条件</param>
        /// <param name="searchOption">探すファイルの条件</param>
        /// <param name="cancel">処理の中止を外部から指示する場合Cancelされたオブジェクトを設定</param>
        /// <returns>条件に一致するファイルパス</returns>
        public static IEnumerable<string> GetFiles(string path, string searchPattern, System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly, Cancel? cancel = null) =>
            EnumerateFiles(path, searchPattern, searchOption, cancel);

        /// <summary>
        /// パスを解析してGetFilesの引数にしてファイルを検索してGetFilesで取得する。
        /// </summary>
        /// <param name="path">ファイルを検索するフォルダー</param>
        /// <param name="searchOption">探すフォルダー、ファイルの条件</param>
        /// <param name="cancel">処理の中止を外部から指示する場合Cancelされたオブジェクトを設定</param>
        /// <returns>条件に一致するファイルパス</returns>
        public static IEnumerable<string> GetFiles(string path, System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly, Cancel? cancel = null) =>
            EnumerateFiles(path, searchOption, cancel);

        /// <summary>
        /// IEnumerableに入っているパスを解析してGetFilesの引数にしてファイルを検索してGetFilesで取得する。
        /// </summary>
        /// <param name="paths">検索する条件を含むパスが入ったIEnumerable</param>
        /// <param name="searchOption">探すフォルダー、ファイルの条件</param>
        /// <param name="cancel">処理の中止を外部から指示する場合Cancelされたオブジェクトを設定</param>
        /// <returns>条件に一致するファイルパス</returns>
        public static IEnumerable<string> GetFiles(IEnumerable<string> paths, System.IO.SearchOption searchOption = System.IO.SearchOption.TopDirectoryOnly, Cancel? cancel = null) =>
            EnumerateFiles(paths, searchOption, cancel);
    }
}
