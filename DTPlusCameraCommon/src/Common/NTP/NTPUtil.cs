/*
 * Starts and stops a time-sync service by running NTP-Start.bat or NTP-Stop.bat as a hidden child
 * process, and treats exit code 0 as success. TryCallProcess runs the batch file with redirected
 * output, writes each stdout line to the info log and each stderr line to the error log, and
 * blocks until the process exits. Each public method catches a non-zero exit code or a launch
 * failure itself, so neither one throws. A start failure also shows an error dialog, while a stop
 * failure is only logged.
 */
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using System;
using System.Diagnostics;

namespace DTPlusCameraCommon.Common.NTP
{
    public class NTPUtil
    {
        public static void StartNTPService()
        {
            LogUtil.Debug("NTPサービス開始処理開始。");
            try
            {
                int result = TryCallProcess("NTP-Start.bat", null);
                LogUtil.Debug(string.Format("処理結果 {0}", result));
                if (result != 0)
                { 
                    // Thrown only to reach the catch below, so a non-zero exit code is reported
                    // the same way as a failure to launch the batch file.
                    throw new InvalidOperationException("NTPサービス開始処理エラー");
                }
            }
            catch (Exception e)
            {
                // The dialog is shown before logging and blocks this thread until the user closes
                // it.
                MsgUtil.ShowErrorMessage("NTPサービスの起動中にエラーが発生しました。\nDBOX+Cameraの時刻同期が行えません。");
                LogUtil.Error("NTPサービスの起動中にエラーが発生しました。", e);
            }
        }

        public static void StopNTPService()
        {
            LogUtil.Debug("NTPサービス停止処理開始。");
            try
            {
                int result = TryCallProcess("NTP-Stop.bat", null);
                LogUtil.Debug(string.Format("処理結果 {0}", result));
                if (result != 0)
                {
                    throw new InvalidOperationException("NTPサービス停止処理エラー");
                }
                LogUtil.Debug(string.Format("処理結果 {0}", result));
            }
            catch(Exception e)
            {
                LogUtil.Error("NTPサービスの停止中にエラーが発生しました。", e);
            }
        }


        /// <summary>
        /// 標準出力・標準エラー出力をログに出力しながらプロセスを実行し、終了を待つ。
        /// </summary>
        /// <param name="program">実行するプログラム</param>
        /// <param name="args">引数</param>
        /// <returns>プロセス終了コード</returns>
        private static int TryCallProcess(string program, string args)
        {
            using (Process proc = new Process())
            {
                //起動情報設定
                proc.StartInfo.Arguments = args;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;  //起動ウィンドウ非表示
                proc.StartInfo.CreateNoWindow = true;  //コンソール非表示
                proc.StartInfo.UseShellExecute = false; //シェル機能を使用しない
                proc.StartInfo.FileName = program;  //直接起動するファイルのpath
                proc.StartInfo.RedirectStandardOutput = true;  //標準出力をリダイレクトするか
                proc.OutputDataReceived += (sender, e) =>
                {
                    LogUtil.Info(string.Format("NTP起動bat実行:{0}", e.Data));
                };
                proc.StartInfo.RedirectStandardError = true;  //標準エラー出力をリダイレクトするか
                proc.ErrorDataReceived += (sender, e) =>
                {
                    LogUtil.Error(string.Format("NTP起動bat実行時エラー:{0}", e.Data));
                };

                //プロセス開始
                proc.Start();
                // Asynchronous reading starts after Start and before WaitForExit, so a batch file
                // that writes a lot cannot fill the pipe buffer and stall.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                // There is no timeout, so a batch file that never ends blocks the caller here.
                proc.WaitForExit();
                return proc.ExitCode;
            }
        }
    }
}
