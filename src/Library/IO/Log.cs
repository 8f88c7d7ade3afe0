/*
 * Writes log lines to a UTF-8 file opened for appending, or to the console when no file is set.
 * Lines can be prefixed with total and lap elapsed times. The base stopwatch measures the whole
 * run until Reset, and the lap stopwatch restarts after each ElapsedWriteLine. Writes are
 * serialized by lockForWrite, and Dispose uses a separate lock so that its work runs once.
 */
using System.Diagnostics;

namespace Library.IO
{
    /// <summary>
    /// ファイルにログを書き込むためのクラス。経過時間表示もできる。
    /// </summary>
    public class Log
    {
        /// <summary>
        /// ElapsedWriteLine holds this lock while it calls WriteLine, which takes it again. This
        /// works because a Monitor lock can be re-entered by the thread that holds it.
        /// </summary>
        private readonly object lockForWrite = new object();
        private object thisForLock = new object();
        /// <summary>
        /// Both stopwatches stay null until Start is called. While either is null, ElapsedWriteLine
        /// writes the message without times.
        /// </summary>
        private Stopwatch? baseStopwatch;
        private Stopwatch? lapStopwatch;

        /// <summary>
        /// When writer is null, output goes to the console.
        /// </summary>
        private System.IO.StreamWriter? writer;
        private bool disposed;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="startStopWatch">ストップウォッチを開始するかどうか</param>
        public Log(bool startStopWatch=false)
        {
            if (startStopWatch)
            {
                this.Start();
            }
        }
        /// <summary>
        /// コンストラクタ(ファイル名指定
        /// </summary>
        /// <param name="fileName">出力ファイル名</param>
        /// <param name="startStopWatch">ストップウォッチを開始するかどうか</param>
        public Log(string fileName, bool startStopWatch = false)
        {
            this.FileName(fileName);
            if (startStopWatch)
            {
                this.Start();
            }
        }
        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            // The lock and the disposed flag together make repeated or concurrent Dispose calls
            // close the writer only once.
            lock (this.thisForLock)
            {
                if (this.disposed == true)
                {
                    return;
                }
                this.Dispose(true);
                System.GC.SuppressFinalize(this);
                this.disposed = true;
            }
        }



        /// <summary>
        /// 実際に破棄する処理
        /// </summary>
        /// <param name="disposing">マネージドオブジェクトも破棄するかどうか</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                if (this.writer != null)
                {
                    this.writer.Dispose();
                }
            }
        }

        /// <summary>
        /// 出力ファイル名を指定
        /// </summary>
        /// <param name="fileName">出力ファイル名</param>
        public void FileName(string fileName)
        {
            // Any previous writer is closed before it is replaced, so calling FileName again
            // switches to the new file and releases the old one.
            this.writer?.Dispose();
            // true opens the file for appending. AutoFlush pushes each line to disk as soon as it
            // is written, and NewLine "\n" gives LF line endings.
            this.writer = new System.IO.StreamWriter(fileName, true, new System.Text.UTF8Encoding())
            {
                NewLine = "\n",
                AutoFlush = true,
            };
        }
        /// <summary>
        /// 計測開始
        /// </summary>
        public void Start()
        {
            if (this.baseStopwatch == null)
            {
                this.baseStopwatch = new Stopwatch();
            }
            if (this.lapStopwatch == null)
            {
                this.lapStopwatch = new Stopwatch();
            }

            // Calling Start after Stop resumes both stopwatches from their current values instead
            // of starting again from zero.
            this.baseStopwatch.Start();
            this.lapStopwatch.Start();
        }
        /// <summary>
        /// 経過を休止
        /// </summary>
        public void Stop()
        {
            if (this.baseStopwatch != null)
            {
                this.baseStopwatch.Stop();
            }
            if (this.lapStopwatch != null)
            {
                this.lapStopwatch.Stop();
            }
        }

        /// <summary>
        /// 経過を休止してリセット
        /// </summary>
        public void Reset()
        {
            // Reset stops and zeroes both stopwatches but keeps them, so ElapsedWriteLine still
            // prints zero times until Start runs again.
            if (this.baseStopwatch != null)
            {
                this.baseStopwatch.Reset();
            }
            if (this.lapStopwatch != null)
            {
                this.lapStopwatch.Reset();
            }
        }
        /// <summary>
        /// 経過時間を表示して書き込み開始しリセット
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="param">param</param>
        public void ElapsedWriteLine(string message="", params object[] param)
        {
            lock (this.lockForWrite)
            {
                if (this.baseStopwatch == null || this.lapStopwatch == null)
                {
                    // Without stopwatches, the message keeps its placeholders for WriteLine to
                    // fill. The extra "\n" leaves a blank line after the entry.
                    this.WriteLine(message + "\n", param);
                    return;
                }

                // The message is formatted first and then passed as an argument. This way any
                // braces in the formatted result are not parsed again by the outer format.
                message = string.Format(message, param);

                // For example, totals of 5.123 s and 1.5 s with the message "done" produce "<<
                // 00:00:05.1230000 00:00:01.5000000 >> done" followed by a blank line. An empty
                // message gets no separating space.
                this.WriteLine("<< {0} {1} >>{2}{3}\n", this.baseStopwatch.Elapsed, this.lapStopwatch.Elapsed, message != "" ? " " : "", message);
                // Resetting and then starting the lap stopwatch makes the next lap time count from
                // this entry.
                this.lapStopwatch.Reset();
                this.lapStopwatch.Start();
            }
        }

        /// <summary>
        /// メッセージを書き込む
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="param">param</param>
        public void WriteLine(string message = "", params object[] param)
        {
            lock (lockForWrite)
            {
                if (this.writer == null)
                {
                    System.Console.WriteLine(message, param);
                    return;
                }
                // The message is always used as a composite format string, even when param is
                // empty.
                this.writer.WriteLine(message, param);
            }
        }
    }
}
