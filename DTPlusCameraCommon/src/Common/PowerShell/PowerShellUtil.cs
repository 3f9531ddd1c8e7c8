/*
 * Runs a command line through powershell.exe in a hidden process and returns what it printed. Both
 * output streams are captured asynchronously into separate buffers. When the process ends, or is
 * killed at the 10-second limit, the text is built as stdout followed by stderr, each followed by
 * a line break. On timeout the collected output is dropped and a DTPlusCameraCommonException with
 * the timeout code is thrown.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using System;
using System.Diagnostics;
using System.Text;


namespace DTPlusCameraCommon.Common.PowerShell
{
    /// <summary>
    /// PowerShell ユーティリティクラス。
    /// </summary>
    internal class PowerShellUtil
    {
        #region public
        /// <summary>
        /// PowerShellコマンドを実行する。
        /// </summary>
        /// <param name="cmd">実行コマンド</param>
        /// <returns>実行結果</returns>
        public static string ExecuteCmd(string cmd)
        {
            string result = string.Empty;

            LogUtil.Info("PowerShellコマンド実行。");
            LogUtil.Debug(string.Format("実行コマンド:{0}", cmd));

            //プロセス起動情報を設定
            ProcessStartInfo psi = new ProcessStartInfo("powershell.exe", cmd);
            // Uses this process's current directory, so relative paths inside cmd resolve against
            // whatever directory the application is in at call time.
            psi.WorkingDirectory = Environment.CurrentDirectory;
            psi.RedirectStandardOutput = true;//標準出力をリダイレクト
            psi.RedirectStandardError = true;//標準エラー出力をリダイレクト
            psi.UseShellExecute = false;//シェル機能を使用しない
            psi.CreateNoWindow = true;//新しいウィンドウを作成しない
            psi.WindowStyle = ProcessWindowStyle.Hidden;//ウィンドウを非表示

            StringBuilder sb = new StringBuilder();
            // 10 seconds becomes 10000 ms for the WaitForExit call below.
            TimeSpan tOut = TimeSpan.FromSeconds(10.0);

            //プロセスを起動する
            using (Process p = Process.Start(psi))
            {
                StringBuilder stdout = new StringBuilder();
                StringBuilder stderr = new StringBuilder();

                p.OutputDataReceived += (sender, e) => 
                {
                    // A null Data marks the end of the stream and is skipped, so no extra blank
                    // line is added for it.
                    if (e.Data != null) stdout.AppendLine(e.Data);
                };
                p.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data != null) stderr.AppendLine(e.Data);
                };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();

                bool timeout = false;
                if (!p.WaitForExit((Int32)tOut.TotalMilliseconds))
                {
                    //一定時間経過したらプロセスを強制的に殺す
                    timeout = true;
                    // The output gathered so far is still appended below but is then discarded,
                    // because the timeout branch throws before the result is returned.
                    p.Kill();
                }
                else
                {
                    // 時間内に終了した場合は、非同期の出力の読込みが終わるまで待つ
                    p.WaitForExit();
                }
                // Stops the event-driven reads so no handler appends to stdout or stderr while
                // they are being copied.
                p.CancelOutputRead();
                p.CancelErrorRead();

                sb.AppendLine(stdout.ToString());
                sb.AppendLine(stderr.ToString());

                if (timeout)
                {
                    LogUtil.Error("PowerShellコマンド実行処理中にタイムアウトが発生しました。");
                    throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.PowerShellCmdTimeout);
                }
            }

            // Example: stdout "OK" with empty stderr gives "OK\r\n\r\n\r\n", because the captured
            // line already ends with a break and each AppendLine adds one more.
            result = sb.ToString();

            LogUtil.Debug(string.Format("PowerShell実行結果：{0}", result));
            return result;
        }
        #endregion
    }
}
