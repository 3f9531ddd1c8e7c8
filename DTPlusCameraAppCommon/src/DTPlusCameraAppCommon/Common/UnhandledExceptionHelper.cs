/*
 * Sends the three process-wide unhandled-exception events (WPF dispatcher, unobserved tasks,
 * AppDomain) into one Report method. Report logs the exception with a message naming its source,
 * then shows the user one fixed error text. No handler sets Handled or SetObserved, so the
 * runtime's default outcome for each event still applies after reporting.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;

namespace DTPlusCameraAppCommon.Common
{
    /// <summary>
    /// 未処理の例外をログに記録し、ユーザーに知らせるハンドラです。
    /// </summary>
    public static class UnhandledExceptionHelper
    {
        /// <summary>
        /// ユーザーに表示するメッセージ
        /// </summary>
        private const string ErrorMessage = "予期しないエラーが発生しました。";

        /// <summary>
        /// UI スレッドの未処理例外
        /// </summary>
        public static void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Report("UIスレッドで未処理の例外が発生しました。", e.Exception);
        }

        /// <summary>
        /// 監視されなかったタスクの例外
        /// </summary>
        public static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Report("タスクで未処理の例外が発生しました。", e.Exception);
        }

        /// <summary>
        /// その他のスレッドの未処理例外
        /// </summary>
        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; if it is not an Exception, the cast yields null
            // and only the message is logged.
            Report("未処理の例外が発生しました。", e.ExceptionObject as Exception);
        }

        /// <summary>
        /// 例外をログに記録し、エラーメッセージを表示します。
        /// </summary>
        private static void Report(string logMsg_, Exception ex_)
        {
            LogUtil.Error(logMsg_, ex_);
            // The log entry is queued before the user is prompted.
            MsgUtil.ShowErrorMessage(ErrorMessage);
        }
    }
}
