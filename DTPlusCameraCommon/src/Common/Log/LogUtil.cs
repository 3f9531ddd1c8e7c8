/*
 * Asynchronous file logger. Error, Info and Debug filter by level, then put a timestamped line on
 * a blocking queue. One long-running task, started by InitAsync, drains the queue and appends each
 * line to the log file. When the next line would exceed the per-file size, the file is rolled into
 * numbered files first. Lines logged before InitAsync wait in the queue. The level is reread from
 * AppConfig on every call, so a change takes effect immediately. lockObj guards the output
 * settings shared by InitAsync and the writer.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DTPlusCameraCommon.Common.Config;

namespace DTPlusCameraCommon.Common.Log
{
    /// <summary>
    /// ログ出力ユーティリティクラス。
    /// 出力はキューに積み、InitAsync で開始した書込みタスクがファイルへ書き出す。
    /// ログレベル（AppConfig.Values.LogLevel）：1=Error, 2=Info, 3=Debug まで出力する。
    /// </summary>
    public static class LogUtil
    {
        #region メンバー変数

        private const int LevelError = 1;
        private const int LevelInfo = 2;
        private const int LevelDebug = 3;

        /// <summary>
        /// 設定が無い場合のログレベル
        /// </summary>
        private const int DefaultLevel = LevelInfo;

        /// <summary>
        /// The queue is unbounded, so logging calls never block. This class never completes it, so
        /// the writer loop runs for the life of the process.
        /// </summary>
        private static readonly BlockingCollection<string> queue = new BlockingCollection<string>();
        private static readonly object lockObj = new object();
        /// <summary>
        /// Null until the first InitAsync; later calls reuse the same task.
        /// </summary>
        private static Task writerTask;

        private static string outputDir;
        private static string fileName;
        private static long totalFilesMaxSize;
        private static long fileMaxSize;

        #endregion

        #region 外部からのアクセス向け

        /// <summary>
        /// ログ出力を開始する。これ以前の出力はキューに残り、開始後に書き出される。
        /// </summary>
        /// <param name="dir_">出力先フォルダ</param>
        /// <param name="fileName_">ログファイル名</param>
        /// <param name="totalFilesMaxSize_">ログファイルの最大合計サイズ</param>
        /// <param name="fileMaxSize_">ログファイルの最大ファイルサイズ</param>
        public static Task InitAsync(string dir_, string fileName_, long totalFilesMaxSize_, long fileMaxSize_)
        {
            // A repeated InitAsync replaces the folder, name and limits, which the writer uses
            // from its next line, but starts no second writer.
            lock (lockObj)
            {
                outputDir = dir_;
                fileName = fileName_;
                totalFilesMaxSize = totalFilesMaxSize_;
                fileMaxSize = fileMaxSize_;
                // The folder is created before the writer can append to it. An invalid path throws
                // here, to the caller.
                Directory.CreateDirectory(outputDir);
                if (writerTask == null)
                {
                    writerTask = Task.Factory.StartNew(WriteLoop, TaskCreationOptions.LongRunning);
                }
                // The returned task is the writer loop itself, not an initialization step, so
                // awaiting it does not signal that logging is ready.
                return writerTask;
            }
        }

        public static void Error(string msg_)
        {
            Write(LevelError, "ERROR", msg_);
        }

        public static void Error(string msg_, Exception ex_)
        {
            // The exception's ToString puts type, message and stack trace on the following lines.
            // A null ex_ adds only the line break.
            Write(LevelError, "ERROR", msg_ + Environment.NewLine + ex_);
        }

        public static void Info(string msg_)
        {
            // The trailing space pads INFO to the five-character width of ERROR and DEBUG, so the
            // columns line up.
            Write(LevelInfo, "INFO ", msg_);
        }

        public static void Info(string formName_, string action_, string msg_)
        {
            // For example, formName_ "Main", action_ "Open" and msg_ "done" give "[Main][Open]
            // done".
            Write(LevelInfo, "INFO ", string.Format("[{0}][{1}] {2}", formName_, action_, msg_));
        }

        public static void Debug(string msg_)
        {
            Write(LevelDebug, "DEBUG", msg_);
        }

        /// <summary>
        /// 処理時間計測を開始する。戻り値の破棄時に経過時間を出力する。
        /// </summary>
        /// <param name="name_">計測対象の処理名</param>
        public static IDisposable BeginTimerLog(string name_)
        {
            return new TimerLog(name_);
        }

        #endregion

        #region 内部処理

        private static void Write(int level_, string levelName_, string msg_)
        {
            // Higher numbers are more verbose. At level 2, Debug (3) is dropped while Error (1)
            // and Info (2) pass.
            if (level_ > CurrentLevel())
            {
                return;
            }
            // The time and thread id are taken when the line is queued, not when it is written, so
            // they reflect the logging call.
            queue.Add(string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] [{2}] {3}",
                DateTime.Now, levelName_, Thread.CurrentThread.ManagedThreadId, msg_));
        }

        private static int CurrentLevel()
        {
            int level;
            var values = AppConfig.Values;
            // Falls back to Info when the config is not loaded or LogLevel is not an integer. Any
            // integer is accepted, so 0 or a negative value drops every level, including errors.
            return (values != null && int.TryParse(values.LogLevel, out level)) ? level : DefaultLevel;
        }

        /// <summary>
        /// キューの内容をファイルへ書き出し続ける。
        /// </summary>
        private static void WriteLoop()
        {
            // Blocks while the queue is empty.
            foreach (var line in queue.GetConsumingEnumerable())
            {
                // Any failure drops only the current line; the loop continues with the next one.
                try
                {
                    // Holding the lock keeps InitAsync from changing the path or limits partway
                    // through a size check, roll and append.
                    lock (lockObj)
                    {
                        string path = Path.Combine(outputDir, fileName + ".log");
                        byte[] bytes = Encoding.UTF8.GetBytes(line + Environment.NewLine);
                        // Rolls only when the file exists and this line would push it past
                        // fileMaxSize. With a 1000-byte limit, a 990-byte file and a 20-byte line,
                        // 1010 > 1000 triggers a roll first. A line larger than the limit is still
                        // written whole to the fresh file.
                        if (File.Exists(path) && new FileInfo(path).Length + bytes.Length > fileMaxSize)
                        {
                            Roll();
                        }
                        // FileShare.ReadWrite lets other processes open the file while it is being
                        // appended.
                        using (var fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        {
                            fs.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // ログ出力の失敗でアプリケーションを止めない
                }
            }
        }

        /// <summary>
        /// 現在のファイルを「名前.1.log」へ送り、古い順に「.2」「.3」…とずらす。
        /// 合計サイズが上限を超える古いファイルは削除する。
        /// </summary>
        private static void Roll()
        {
            // count ends at the first missing index. For example, with .1 and .2 present, count
            // becomes 3.
            int count = 1;
            while (File.Exists(RolledPath(count)))
            {
                count++;
            }
            // Moves from the highest index down, so no move lands on a file not yet moved: .2 to
            // .3, then .1 to .2.
            for (int i = count - 1; i >= 1; i--)
            {
                File.Move(RolledPath(i), RolledPath(i + 1));
            }
            // The current file becomes .1, so after this step indexes 1 to count all exist.
            File.Move(Path.Combine(outputDir, fileName + ".log"), RolledPath(1));

            // Sums sizes from newest to oldest and deletes each file once the running total
            // exceeds totalFilesMaxSize. A deleted file's size still counts, so every older file
            // after it is deleted too. If the new .1 alone is over the limit, all rolled files go.
            // The active .log is not counted.
            long total = 0;
            for (int i = 1; i <= count; i++)
            {
                total += new FileInfo(RolledPath(i)).Length;
                if (total > totalFilesMaxSize)
                {
                    File.Delete(RolledPath(i));
                }
            }
        }

        private static string RolledPath(int index_)
        {
            return Path.Combine(outputDir, string.Format("{0}.{1}.log", fileName, index_));
        }

        /// <summary>
        /// 処理時間計測用クラス
        /// </summary>
        private class TimerLog : IDisposable
        {
            private readonly string name;
            /// <summary>
            /// The stopwatch starts at construction, so the time covers BeginTimerLog to Dispose.
            /// Both messages are Info level and are dropped below level 2.
            /// </summary>
            private readonly Stopwatch watch = Stopwatch.StartNew();

            internal TimerLog(string name_)
            {
                name = name_;
                Info(string.Format("{0} 開始。", name));
            }

            public void Dispose()
            {
                // Each Dispose call logs another end line with the time measured so far.
                Info(string.Format("{0} 終了。処理時間：{1}ms", name, watch.ElapsedMilliseconds));
            }
        }

        #endregion
    }
}
