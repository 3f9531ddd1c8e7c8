/*
 * Downloads one file over HTTP from a camera into a local folder, reporting percent progress and
 * honouring a cancel callback between reads. StartDownload first checks that the target path stays
 * inside the folder. It then streams the response body to disk in 1 KB reads, updating
 * downloadProgress through CalcDownloadProgress and passing it to the progress callback. It ends
 * as Completed when the stream ends at exactly the expected size, as Cancel when checkCancel
 * returns true, or as Timeout when a read fails. A size mismatch or an out-of-folder name throws
 * DTPlusCameraCommonException. IsValidFreeSpaceOnDisk is a separate free-space check.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Diagnostics;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Disk;
using System.Globalization;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Download
{
    public class Downloader
    {
        /// <summary>
        /// The result of StartDownload. NotStarted is only the field's default and is never
        /// assigned here.
        /// </summary>
        public enum Status
        {
            NotStarted = 0x0,
            Downloading = 0x1,
            Completed = 0x2,
            Cancel = 0x3,
            Timeout = 0x4,
        }

        /// <summary>
        /// The last computed percentage, from 0 to 99. It is reset to 0 at the start of each
        /// download.
        /// </summary>
        internal long downloadProgress { get; private set; }

        /// <summary>ダウンロードの1回のデータアクセス数</summary>
        private const int ReadDataSize = 1024;

        /// <summary>ダウンロード時の読み込みデータのタイムアウト時間</summary>
        private const int DownloadReadTimeout = 60000;

        /// <summary>
        /// Status of the current call. A read failure returns Timeout directly without storing it
        /// here.
        /// </summary>
        private Downloader.Status downloadStatus;

        /// <summary>
        /// ダウンロードを実行する
        /// </summary>
        /// <param name="ip"></param>
        public Downloader.Status StartDownload(string dir, string name, string ip, string port, long size, Action<int> progress, Func<bool> checkCancel)
        {
            // The size parameter is the expected byte count and decides success at end of stream,
            // while the response's ContentLength drives the percentage. Throws if name escapes dir
            // or the final size differs; otherwise returns Cancel, Timeout or Completed.
            LogUtil.Debug("ダウンロード開始");
            LogUtil.Debug("   dir: " + dir);
            LogUtil.Debug("  name: " + name);
            LogUtil.Debug("    ip: " + ip);
            LogUtil.Debug("  port: " + port);
            this.downloadStatus = Status.Downloading;

            string fullPath = Path.Combine(dir, name);
            // Checked before any directory is created or request sent, so a name such as
            // "..\\a.bin" fails without touching the disk or network.
            if (!IsInsideDirectory(dir, fullPath))
            {
                LogUtil.Error(string.Format("保存先フォルダ外のファイル名が指定されました。：{0}", name));
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.DownloadAbend);
            }

            downloadProgress = 0;

            // 同じファイル名でも全角/半角の区別はするらしい
            // ※ ファイル名に日本語が含まれてもしっかり動くことは確認済み
            string reqName = string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/{2}", ip, port, Uri.EscapeDataString(name.Trim()));
            LogUtil.Info(string.Format("ダウンロード対象ファイル：{0}", name.Trim()));
            LogUtil.Debug(string.Format("ダウンロード対象ファイル(エスケープ処理後)：{0}", Uri.EscapeDataString(name.Trim())));

            // ディレクトリが無ければ作る
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

            // ダウンロードを実際に行う
            System.Net.WebRequest req = WebRequest.Create(reqName);
            // Errors from GetResponse, such as a refused connection or an HTTP error status, are
            // not caught here and propagate to the caller.
            WebResponse response = req.GetResponse();
            using (Stream stream = response.GetResponseStream())
            {
                // A read that stalls for 60 seconds throws, which the loop below turns into a
                // Timeout result.
                stream.ReadTimeout = DownloadReadTimeout;
                // FileMode.Create truncates any existing file of the same name. A cancelled or
                // failed download leaves the partial file in place.
                using (FileStream fileStr = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
                {
                    // Used only for the progress percentage; completeness is judged against size
                    // instead.
                    long length = response.ContentLength;
                    long currentPosition = 0;

                    byte[] buffer = new byte[ReadDataSize];

                    // Each pass checks cancel first, then reads up to 1 KB. Cancellation therefore
                    // takes effect only between reads, so a stalled read can delay it by up to the
                    // 60-second timeout.
                    while (true)
                    {
                        // 中断リクエスト
                        if (checkCancel())
                        {
                            LogUtil.Info("ダウンロード処理を中断します。");
                            this.downloadStatus = Status.Cancel;
                            break;
                        }

                        // 書き込み
                        int bytesRead = 0;
                        try
                        {
                            // Read may return fewer than 1024 bytes; only bytesRead bytes are
                            // written and counted.
                            bytesRead = stream.Read(buffer, 0, buffer.Length);
                        }
                        catch (Exception e) when (e is IOException || e is WebException)
                        {
                            // 接続断
                            LogUtil.Error("ダウンロード中に接続が切断されました。", e);
                            return Status.Timeout;
                        }

                        // 0が返ってきたら終了
                        if (bytesRead == 0)
                        {
                            // Zero bytes means end of stream. For example, with size 2048 and only
                            // 1024 bytes received, this throws DownloadAbend instead of returning
                            // Completed.
                            if (currentPosition != size)
                            {
                                LogUtil.Error(string.Format("ダウンロード終了時のダウンロード済みデータサイズが不足しています。( {0} / {1} )", currentPosition, size));
                                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.DownloadAbend);
                            }
                            this.downloadStatus = Status.Completed;
                            break;
                        }

                        fileStr.Write(buffer, 0, bytesRead);
                        currentPosition += bytesRead;

                        CalcDownloadProgress(currentPosition, length);

                        // The callback runs on the downloading thread after every chunk and never
                        // receives 100 from here.
                        progress((int)downloadProgress);
                    }
                }
            }

            return this.downloadStatus;
        }

        /// <summary>
        /// 保存先のパスが指定フォルダ内に収まっているかを判定する
        /// </summary>
        /// <param name="dir">保存先フォルダ</param>
        /// <param name="fullPath">保存先のパス</param>
        /// <returns></returns>
        private static bool IsInsideDirectory(string dir, string fullPath)
        {
            // An empty dir means the current directory, which matches how Path.Combine leaves name
            // relative and GetFullPath resolves it.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir);
            // The trailing separator stops a sibling such as C:\\dl2\\a.bin from matching the base
            // folder C:\\dl.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string targetPath = Path.GetFullPath(fullPath);
            // The comparison ignores case. A name that resolves to the folder itself lacks the
            // trailing separator and so fails.
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// パーセンテージを計算する（最大99[%]）
        /// </summary>
        /// <param name="downloadSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        private void CalcDownloadProgress(long downloadSize, long total)
        {
            // Integer percent, truncated: 512000 of 1024000 gives 50. Reaching or passing total
            // caps at 99, so completion is signalled by the Completed status rather than by 100.
            int rate = (int)((downloadSize * 100) / total);
            if (100 <= rate)
            {
                rate = 99;
            }
            downloadProgress = rate;
        }

        /// <summary>
        /// ディスクの空き容量が入力値よりも大きいかチェックする
        /// </summary>
        /// <param name="totalFileSize_">ダウンロードデータサイズ</param>
        /// <param name="driveName_">ドライブ名</param>
        /// <returns></returns>
        public static bool IsValidFreeSpaceOnDisk(long totalFileSize_, string driveName_)
        {
            LogUtil.Info(String.Format("チェック対象のダウンロードデータサイズ：{0}B", totalFileSize_));
            // Free space exactly equal to the size passes; only strictly less fails.
            if (DriveInfoUtil.FetchFreeSize(driveName_) < totalFileSize_)
            {
                LogUtil.Info(String.Format("ドライブ{0}の空き容量が不足しています。", driveName_));
                return false;
            }
            return true;
        }
    }
}
