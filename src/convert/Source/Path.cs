/*
 * Static path helpers that mostly forward to System.IO.Path, adding separator-trimming joins,
 * drive-letter capitalizing and a regex extension rule that GetFileNameWithoutExtension builds on.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Library.IO {
	public class Path : Base {
		public static string CapitalizeDriveLetter(string fileName) {
			// Only a lowercase ASCII letter before a colon changes, so "c:\x" becomes "C:\x";
			// shorter strings pass through.
			if (1 < fileName.Length && ':' == fileName[1] && 'a' <= fileName[0] && fileName[0] <= 'z') {
				return fileName.Substring(0, 1).ToUpper() + fileName.Substring(1);
			}
			return fileName;
		}

		public static string Combine(params string[] elements) {
			List<string> list = [];
			foreach ((int i, string element) in Standard.Enumerate(elements)) {
				string s = element.TrimEnd('\\', '/');
				if (0 < i) {
					s = s.TrimStart('\\', '/');
				}
				// A first element of only separators is kept as empty, so Combine("/", "usr/",
				// "/bin") joins "", "usr", "bin" into "/usr/bin" when the separator is '/'; other
				// empty parts are dropped.
				if (0 < s.Length || (0 == i && 0 < element.Length)) {
					list.Add(s);
				}
			}
			return string.Join(System.IO.Path.DirectorySeparatorChar, list);
		}

		public static string Combine(IEnumerable<string> elements) {
			return Combine(elements.ToArray());
		}

		public static string GetFileName(string fileName) {
			return System.IO.Path.GetFileName(fileName);
		}

		public static string GetFileNameWithoutExtension(string fileName) {
			fileName = System.IO.Path.GetFileName(fileName);

			string s = GetExtension(fileName);

			return fileName.Substring(0, fileName.Length - s.Length);
		}

		/// <summary>
		/// Matches the last dot through the end unless only dots precede it in its segment:
		/// ".gitignore" has no extension, "a.txt" gives ".txt".
		/// </summary>
		static readonly Regex mReExtension = new(@"(?<!(?:^|[\\/])\.*)\.[^\.\\/]*$");

		public static string GetExtension(string fileName) {
			Match match = mReExtension.Match(fileName);
			if (match.Success) {
				return match.Groups[0].Value;
			}
			return string.Empty;
		}

		public static string GetFolderName(string fileName) {
			return System.IO.Path.GetDirectoryName(fileName)!;
		}

		public static string GetFullPath(string fileName) {
			return System.IO.Path.GetFullPath(fileName);
		}

		public static string GetPathRoot(string fileName) {
			return System.IO.Path.GetPathRoot(fileName)!;
		}

		public static string GetTempFileName() {
			return System.IO.Path.GetTempFileName();
		}

		public static string GetTempFolderName() {
			return System.IO.Path.GetTempPath().TrimEnd('\\');
		}
	}
}
