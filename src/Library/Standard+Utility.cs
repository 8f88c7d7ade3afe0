/*
 * Holds three helpers nested in Standard: a wildcard file name matcher, a lock built on an
 * exclusively opened file, and a scope object that replaces the console's redirected standard
 * streams with readers and writers of chosen encodings. MatchFileName compiles each wildcard into
 * a case-insensitive regex once, in SetPattern, and IsMatch tests names against that array. Lock
 * and ManageStandardInputOutputEncoding acquire in their constructors and release in Dispose. A
 * lock object and a flag make Dispose run only once, and their finalizers call the release path
 * directly.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Library
{
    public static partial class Standard
    {
        public class MatchFileName
        {
            /// <summary>
            /// An empty array means no usable pattern; Count reads its length.
            /// </summary>
            private Regex[] mFileNamePatternRegexes = new Regex[0];
            /// <summary>
            /// Matches one regex metacharacter so that it can be prefixed with a backslash before
            /// the wildcard tokens are rewritten.
            /// </summary>
            private static readonly Regex mEscapeMetaCharRegex = new Regex(@"([\.\$\^\{\[\(\|\)\*\+\?\\])");

            public MatchFileName()
            {
                SetPattern((string?)null);
            }
            public MatchFileName(IEnumerable<string> args)
            {
                SetPattern(args);
            }
            public MatchFileName(string arg)
            {
                SetPattern(arg);
            }
            /// <summary>
            /// Replaces the current patterns rather than adding to them. Empty and whitespace-only
            /// entries are skipped, and the dictionary keeps identical patterns once. A pattern
            /// whose regex fails to build is dropped silently, so Count can be smaller than the
            /// input.
            /// </summary>
            public void SetPattern(IEnumerable<string>? args)
            {
                if (null == args)
                {
                    mFileNamePatternRegexes = new Regex[0];
                    return;
                }
                Dictionary<string, Regex> regexes = new();
                foreach (string arg in args)
                {
                    if (!string.IsNullOrWhiteSpace(arg))
                    {
                        // Example: *.txt escapes to \*\.txt, and \* then becomes [^\\/]*, giving
                        // (?i)(?:^|[\\/])[^\\/]*\.txt$. That matches dir\A.TXT but not a.txt.bak.
                        // ** is rewritten first, so it becomes .* and can span separators, while *
                        // and ? stay inside one path segment. The prefix lets a pattern match the
                        // whole name or the tail after a separator.
                        string fileNameRegexPattern = @"(?i)(?:^|[\\/])" + mEscapeMetaCharRegex.Replace(arg, @"\$1").Replace(@"\*\*", @".*").Replace(@"\*", @"[^\\/]*").Replace(@"\?", @"[^\\/]") + @"$";
                        if (!regexes.ContainsKey(fileNameRegexPattern))
                        {
                            try
                            {
                                regexes[fileNameRegexPattern] = new Regex(fileNameRegexPattern);
                            }
                            catch { }
                        }
                    }
                }
                mFileNamePatternRegexes = regexes.Values.ToArray();
            }
            /// <summary>
            /// A null clears all patterns. Any other string, even an empty one, goes through the
            /// list overload, where blank text is skipped.
            /// </summary>
            public void SetPattern(string? arg)
            {
                if (null == arg)
                {
                    mFileNamePatternRegexes = new Regex[0];
                    return;
                }
                SetPattern(new string[] { arg });
            }
            public int Count { get { return mFileNamePatternRegexes.Length; } }
            /// <summary>
            /// Returns true on the first regex that matches. A regex that throws while matching
            /// counts as no match.
            /// </summary>
            public bool IsMatch(string fileName)
            {
                bool ret = false;
                foreach (var fileNameRegex in mFileNamePatternRegexes)
                {
                    try
                    {
                        if (fileNameRegex.IsMatch(fileName))
                        {
                            ret = true;
                            break;
                        }
                    }
                    catch { }
                }
                return ret;
            }
            /// <summary>
            /// With no usable pattern every name passes, so an empty filter acts as select-all.
            /// </summary>
            public bool IsMatchOrNotSpecifiedPattern(string fileName)
            {
                return (Count == 0 || IsMatch(fileName));
            }
        }

        /// <summary>
        /// Holds a file open with FileShare.None as a mutual-exclusion marker.
        /// FileOptions.DeleteOnClose removes the file when the stream is released.
        /// </summary>
        public class Lock : IDisposable
        {
#pragma warning disable CS0169
            private readonly object thisForLock = new object();
#pragma warning restore CS0169
            private string mFileName;
            private FileStream mStream;
            private bool disposed = false;
            /// <summary>
            /// The constructor blocks until the file can be opened. The timeout of -1 makes Retry
            /// loop without limit, and the wait of 0 falls back to its 200 ms pause. The parent
            /// directory is created first. A bare name such as the default .lock has an empty
            /// directory part and lands in the current directory.
            /// </summary>
            public Lock(string fileName = ".lock")
            {
                mFileName = fileName;
                string dir = Path.GetDirectoryName(mFileName);
                if (0 < dir.Length && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
                Standard.Retry(() =>
                {
                    try
                    {
                        mStream = new FileStream(mFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
                    }
                    catch
                    {
                        return false;
                    }
                    return true;
                }, -1, 0);
            }
            /// <summary>
            /// A second Dispose is a no-op. Suppressing finalisation keeps the finalizer from
            /// running the release again.
            /// </summary>
            public void Dispose()
            {
                lock (thisForLock)
                {
                    if (disposed) { return; }
                    Dispose(true);
                    GC.SuppressFinalize(this);
                    disposed = true;
                }
            }
            /// <summary>
            /// Closing the stream releases the lock and deletes the file; errors while closing are
            /// ignored.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                try
                {
                    mStream?.Dispose();
                }
                catch { }
            }
            ~Lock()
            {
                Dispose(false);
            }
        }

        /// <summary>
        /// Only redirected streams are touched, so an interactive console keeps its own encoding.
        /// </summary>
        public class ManageStandardInputOutputEncoding : IDisposable
        {
            private const int READ_SIZE = 65536;
            private Encoding mInputEncoding;
            private Encoding mOutputEncoding;
            private Encoding mErrorEncoding;
            private TextReader? mStdinOriginalTextReader;
            private TextWriter? mStdoutOriginalTextWriter;
            private TextWriter? mStderrOriginalTextWriter;
            private MemoryStream? mStdinMemoryStream;
            private StreamReader? mStdinStreamReader;
            private StreamWriter? mStdoutStreamWriter;
            private StreamWriter? mStderrStreamWriter;
            private string? mStdoutOriginalNewLine;
            private string? mStderrOriginalNewLine;
#pragma warning disable CS0169
            private readonly object thisForLock = new object();
#pragma warning restore CS0169
            private bool disposed = false;

            /// <summary>
            /// If stdin has no explicit encoding but a detector is given, the whole input is read
            /// into memory, the detector inspects it, and a reader over that buffer replaces
            /// Console.In. If an explicit encoding differs from the current one, a reader goes
            /// straight over the raw stream instead. Stdout and stderr get a new writer only when
            /// an explicit encoding differs, and outputLineFeed switches their NewLine to LF. Each
            /// original is recorded so that Dispose can put it back.
            /// </summary>
            public ManageStandardInputOutputEncoding(Encoding? stdinEncoding = null, Encoding? stdoutEncoding = null, Encoding? stderrEncoding = null, Func<Stream, Encoding?>? encodingDetector = null, bool outputLineFeed = false)
            {
                mInputEncoding = Console.InputEncoding;
                mOutputEncoding = Console.OutputEncoding;
                mErrorEncoding = Console.Error.Encoding;
                mStdinOriginalTextReader = null;
                mStdoutOriginalTextWriter = null;
                mStderrOriginalTextWriter = null;
                mStdinMemoryStream = null;
                mStdinStreamReader = null;
                mStdoutStreamWriter = null;
                mStderrStreamWriter = null;
                mStdoutOriginalNewLine = null;
                mStderrOriginalNewLine = null;

                if (Console.IsInputRedirected)
                {
                    if (null == stdinEncoding && null != encodingDetector)
                    {
                        mStdinOriginalTextReader = Console.In;
                        mStdinMemoryStream = new MemoryStream();
                        using (var binReader = new BinaryReader(Console.OpenStandardInput()))
                        {
                            while (true)
                            {
                                // Reads in 64 KiB chunks until an empty chunk signals the end of
                                // input.
                                var readData = binReader.ReadBytes(READ_SIZE);
                                if (readData.Length == 0)
                                {
                                    break;
                                }
                                mStdinMemoryStream.Write(readData, 0, readData.Length);
                            }
                        }
                        // The buffer is rewound before detection and again after it, because the
                        // detector may leave the position anywhere. A null result falls back to
                        // Encoding.Default.
                        mStdinMemoryStream.Position = 0;
                        mInputEncoding = encodingDetector(mStdinMemoryStream) ?? Encoding.Default;
                        mStdinMemoryStream.Position = 0;
                        mStdinStreamReader = new StreamReader(mStdinMemoryStream, mInputEncoding);
                        Console.SetIn(mStdinStreamReader);
                    }
                    else if (null != stdinEncoding && Console.InputEncoding != stdinEncoding)
                    {
                        mStdinOriginalTextReader = Console.In;
                        mStdinStreamReader = new StreamReader(Console.OpenStandardInput(), stdinEncoding);
                        Console.SetIn(mStdinStreamReader);
                        mInputEncoding = stdinEncoding;
                    }
                }
                if (Console.IsOutputRedirected)
                {
                    if (null != stdoutEncoding && Console.OutputEncoding != stdoutEncoding)
                    {
                        mStdoutOriginalTextWriter = Console.Out;
                        mStdoutStreamWriter = new StreamWriter(Console.OpenStandardOutput(), stdoutEncoding);
                        Console.SetOut(mStdoutStreamWriter);
                        mOutputEncoding = stdoutEncoding;
                    }
                    if (outputLineFeed)
                    {
                        // Applied to whatever Console.Out now is, which is the new writer if it
                        // was just replaced.
                        mStdoutOriginalNewLine = Console.Out.NewLine;
                        Console.Out.NewLine = "\n";
                    }
                }
                if (Console.IsErrorRedirected)
                {
                    if (null != stderrEncoding && Console.Error.Encoding != stderrEncoding)
                    {
                        mStderrOriginalTextWriter = Console.Error;
                        mStderrStreamWriter = new StreamWriter(Console.OpenStandardError(), stderrEncoding);
                        Console.SetError(mStderrStreamWriter);
                        mErrorEncoding = stderrEncoding;
                    }
                    if (outputLineFeed)
                    {
                        mStderrOriginalNewLine = Console.Error.NewLine;
                        Console.Error.NewLine = "\n";
                    }
                }
            }
            /// <summary>
            /// Non-null only when stdin was buffered for detection; it is the stream the installed
            /// reader consumes.
            /// </summary>
            public Stream? InputStream { get { return mStdinMemoryStream; } }
            public Encoding InputEncoding { get { return mInputEncoding; } }
            /// <summary>
            /// Each get opens a fresh standard output stream rather than returning the replacement
            /// writer's stream.
            /// </summary>
            public Stream OutputStream { get { return Console.OpenStandardOutput(); } }
            public Encoding OutputEncoding { get { return mOutputEncoding; } }
            public Stream ErrorStream { get { return Console.OpenStandardError(); } }
            public Encoding ErrorEncoding { get { return mErrorEncoding; } }

            public void Dispose()
            {
                lock (thisForLock)
                {
                    if (disposed) { return; }
                    Dispose(true);
                    GC.SuppressFinalize(this);
                    disposed = true;
                }
            }
            /// <summary>
            /// Undoes the constructor in reverse order: stderr, then stdout, then stdin. For each,
            /// it restores NewLine and the original reader or writer before disposing the
            /// replacement, which also flushes anything still buffered. Every step has its own try,
            /// so one failure does not stop the rest of the restore.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                try
                {
                    if (null != mStderrOriginalNewLine)
                    {
                        Console.Error.NewLine = mStderrOriginalNewLine;
                    }
                }
                catch { }
                try
                {
                    if (null != mStderrOriginalTextWriter)
                    {
                        Console.SetError(mStderrOriginalTextWriter);
                    }
                }
                catch { }
                try
                {
                    mStderrStreamWriter?.Dispose();
                }
                catch { }
                try
                {
                    if (null != mStdoutOriginalNewLine)
                    {
                        Console.Out.NewLine = mStdoutOriginalNewLine;
                    }
                }
                catch { }
                try
                {
                    if (null != mStdoutOriginalTextWriter)
                    {
                        Console.SetOut(mStdoutOriginalTextWriter);
                    }
                }
                catch { }
                try
                {
                    mStdoutStreamWriter?.Dispose();
                }
                catch { }
                try
                {
                    if (null != mStdinOriginalTextReader)
                    {
                        Console.SetIn(mStdinOriginalTextReader);
                    }
                }
                catch { }
                try
                {
                    mStdinStreamReader?.Dispose();
                }
                catch { }
                try
                {
                    mStdinMemoryStream?.Dispose();
                }
                catch { }
            }
            ~ManageStandardInputOutputEncoding()
            {
                Dispose(false);
            }
        }
    }
}
