/*
 * Backs an information dialog that closes itself after a fixed delay. Each constructor calls Init,
 * which sets the title and message, disables closing and starts a 3000 ms one-shot timer. When the
 * timer fires, OnTimerElapsed enables closing, runs the optional callback, disposes the timer and
 * closes the screen.
 */
using System.Threading;
using System.Windows;
using Caliburn.Micro;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// 情報ダイアログViewModel
    /// </summary>
    public class InfoMessageWindowViewModel : Screen ,IInfoMessageWindowViewModel
    {
        // タイムアウト時間
        private const int TimeoutForClose = 3000;

        /// <summary>
        /// A callback with no parameters, run just before the dialog closes itself.
        /// </summary>
        public delegate void CloseCallback();
        /// <summary>
        /// 表示情報
        /// </summary>
        public string InfoMsg { get; set; }

        private System.Threading.Timer _timeoutTimer;
        private readonly CloseCallback HanldeCloseCallback;

        private bool _CloseEnabled;
        public bool CloseEnabled
        {
            get
            {
                return _CloseEnabled;
            }
            set
            {
                _CloseEnabled = value;
                NotifyOfPropertyChange("CloseEnabled");
            }
        }
        public string WindowTitle { get; set; }

        /// <summary>
        /// 情報ダイアログViewModel
        /// </summary>
        /// <param name="windowTitle">タイトル</param>
        /// <param name="msg">表示情報</param>
        /// <param name="closeCallback">ダイアログ閉じた時に実行するコールバック呼出先</param>
        public InfoMessageWindowViewModel(string windowTitle
            , string msg
            , CloseCallback closeCallback)
        {
            HanldeCloseCallback = closeCallback;
            Init(windowTitle, msg);
        }

        /// <summary>
        /// 情報ダイアログViewModel
        /// </summary>
        /// <param name="windowTitle">タイトル</param>
        /// <param name="msg">表示情報</param>
        public InfoMessageWindowViewModel(string windowTitle, string msg)
        {
            // Without a callback, HanldeCloseCallback stays null, and the timer only closes the
            // dialog.
            Init(windowTitle, msg);
        }

        /// <summary>
        /// medel初期化
        /// </summary>
        /// <param name="windowTitle">タイトル</param>
        /// <param name="msg">表示情報</param>
        private void Init(string windowTitle, string msg)
        {
            WindowTitle = windowTitle;
            InfoMsg = msg;
            CloseEnabled = false;

            // A period of Timeout.Infinite makes the timer fire once; it starts at construction,
            // not when the dialog is shown.
            _timeoutTimer = new System.Threading.Timer(OnTimerElapsed, null, TimeoutForClose, Timeout.Infinite);
        }

        /// <summary>
        /// 閉じるダイアログのタイマー起動
        /// </summary>
        /// <param name="state"></param>
        private void OnTimerElapsed(object state)
        {
            // System.Threading.Timer calls this on a thread-pool thread, so the property change
            // and TryClose are raised from that thread.
            CloseEnabled = true;

            if (HanldeCloseCallback != null)
            {
                //閉じたあと実行するメソッドがあれば実行
                HanldeCloseCallback();
            }
            //タイマー終了
            _timeoutTimer.Dispose();
            //ダイアログ閉じる
            TryClose();
        }
    }
}
