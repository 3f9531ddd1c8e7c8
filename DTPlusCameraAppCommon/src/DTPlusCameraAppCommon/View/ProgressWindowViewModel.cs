/*
 * Runs a caller's action on a BackgroundWorker while a bound progress window shows a title, text
 * and progress bar. The worker starts when Caliburn initializes the screen, not when it is built.
 * The action gets this view model and calls ReportProgress, which moves updates onto the UI
 * thread, and it polls IsCanceling, which only Cancel sets. When the action ends, the completion
 * handler enables closing and closes the window; an exception from the action is kept in
 * ResultException and thrown again on deactivation.
 */
using Caliburn.Micro;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using System;
using System.ComponentModel;
using System.Windows;
using DialogResult = System.Windows.Forms.DialogResult;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// プログレスウィンドウに出力する情報を保持するViewModel。
    /// 値が変更されたら、画面に反映される。
    /// </summary>
    public class ProgressWindowViewModel : Screen , IProgressWindowViewModel
    {
        /// <summary>
        /// The work to run; it receives this view model so it can report progress and see the
        /// cancel flag.
        /// </summary>
        private System.Action<ProgressWindowViewModel> _action;
        /// <summary>
        /// WorkerSupportsCancellation is set so CancelAsync can be called, but the action never
        /// reads CancellationPending; it stops only by checking IsCanceling.
        /// </summary>
        System.ComponentModel.BackgroundWorker _backgroundWorker;

        //画面名。
        private const string FormName = "プログレス画面";

        private string _WindowTitle;
        private string _Text;
        private bool _IsMarquee;
        private int _ProgressValue;
        private int _ProgressMaximum;
        private bool _CloseEnabled;
        private Visibility _cancelVisibility;

        public string WindowTitle
        {
            get
            {
                return _WindowTitle;
            }
            set
            {
                _WindowTitle = value;
                NotifyOfPropertyChange(() => WindowTitle);
            }
        }

        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                NotifyOfPropertyChange(() => Text);
            }
        }

        public bool IsMarquee
        {
            get
            {
                return _IsMarquee;
            }
            set
            {
                _IsMarquee = value;
                NotifyOfPropertyChange(() => IsMarquee);
            }
        }

        public int ProgressValue
        {
            get
            {
                return _ProgressValue;
            }
            set
            {
                _ProgressValue = value;
                NotifyOfPropertyChange(() => ProgressValue);
            }
        }

        public int ProgressMaximum
        {
            get
            {
                return _ProgressMaximum;
            }
            set
            {
                _ProgressMaximum = value;
                NotifyOfPropertyChange(() => ProgressMaximum);
            }
        }

        /// <summary>
        /// キャンセルフラグ
        /// </summary>
        public bool IsCanceling
        {
            // Read by the action from the worker thread; the constructor sets it false, only
            // Cancel sets it true, and nothing resets it.
            get; private set;
        }

        /// <summary>
        /// 実処理でスローされた例外
        /// </summary>
        public Exception ResultException
        {
            // Set only by the completion handler, before it closes the window, so OnDeactivate can
            // throw it.
            get; private set;
        }

        /// <summary>
        /// Stays false while the action runs and becomes true in the completion handler.
        /// </summary>
        public bool CloseEnabled
        {
            get
            {
                return _CloseEnabled;
            }
            set
            {
                _CloseEnabled = value;
                NotifyOfPropertyChange(() => CloseEnabled);
            }
        }

        /// <summary>
        /// キャンセルボタンの表示フラグ。
        /// </summary>
        public Visibility CancelVisibility
        {
            get { return _cancelVisibility; }
            set
            {
                _cancelVisibility = value;
                NotifyOfPropertyChange(() => CancelVisibility);
            }
        }

        /// <summary>
        /// Sets the initial state and wires the worker, but does not start it; the text and marquee
        /// flag keep their defaults until the action reports.
        /// </summary>
        public ProgressWindowViewModel(string windowTitle, int progressMaximum, System.Action<ProgressWindowViewModel> action)
        {
            _action = action;

            this.WindowTitle = windowTitle;
            this.IsCanceling = false;
            this.CloseEnabled = false;
            ProgressMaximum = progressMaximum;
            ProgressValue = 0;

            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
            _backgroundWorker.WorkerSupportsCancellation = true;
            // DoWork runs on a pool thread; an exception the action throws is caught by
            // BackgroundWorker and comes back as e.Error in the completion handler.
            _backgroundWorker.DoWork += (s, e) =>
            {
                _action(this);
            };

        }


        /// <summary>
        /// メッセージと進捗を報告する。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="value"></param>
        public void ReportProgress(string text, int value)
        {
            // The action calls this from the worker thread, so both bound properties are set
            // through Execute.OnUIThread.
            Execute.OnUIThread(() =>
            {
                this.Text = text;
                this.ProgressValue = value;
            });
        }

        /// <summary>
        /// 進捗を報告する。
        /// </summary>
        /// <param name="value"></param>
        public void ReportProgress(int value)
        {
            Execute.OnUIThread(() =>
            {
                this.ProgressValue = value;
            });
        }
        
        /// <summary>
        /// 画面初期化処理。
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // OnInitialize runs once per screen, so the action is started once, when the dialog is
            // first shown.
            _backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 非活性化
        /// </summary>
        /// <param name="close"></param>
        protected override void OnDeactivate(bool close)
        {
            // Base deactivation runs first, so the window is already closing when the kept
            // exception is thrown from the close call.
            base.OnDeactivate(close);

            // DoWork内部でエラーが発生した場合は、
            // プログレスダイアログで握りつぶす為、ここで再度スロー。
            if (ResultException != null)
            {
                // Throwing the stored exception object again keeps its type, so a caller can catch
                // the same type the action threw.
                throw ResultException;
            }
        }

        void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The log call is the handler's first step, before CloseEnabled is set and before any
            // close.
            LogUtil.Info("実行終了。");
            // 閉じるボタンを有効にしておく。
            this.CloseEnabled = true;

            // ResultException must be set before TryClose, because TryClose leads to OnDeactivate,
            // which checks it.
            if (e.Error != null)
            {
                this.ResultException = e.Error;
                TryClose();
                return;
            }

            if (e.Cancelled)
            {
                TryClose(false);
                return;
            }

            // A run that ends without an error closes the dialog with a true result.
            TryClose(true);
        }

        /// <summary>
        /// キャンセルボタンクリック。
        /// </summary>
        public void Cancel()
        {
            LogUtil.Info(FormName, "キャンセルボタンクリック", "プログレス画面終了。");
            _backgroundWorker.CancelAsync();
            this.IsCanceling = true;
        }

        /// <summary>
        /// ファイルダウンロードのキャンセル処理を実行。
        /// </summary>
        public void CancelDownload()
        {
            // Can be called from outside the window; the IsCanceling check makes a second call do
            // nothing, so the notice shows at most once.
            LogUtil.Info("画面外部からのキャンセル処理呼び出し。");

            // キャンセル済みであるかどうか判別
            if (!IsCanceling)
            {
                // 中断通知メッセージを表示
                LogUtil.Info("キャンセル処理実行。");

                // Cancel runs before the message box, so the flag is already set while the box
                // waits for OK.
                Cancel();
                MsgUtil.ShowMessage("電波環境が悪くなったため、ファイルダウンロードの中断を実行しました。", "ファイルダウンロードの中断",
                                     System.Windows.Forms.MessageBoxButtons.OK,
                                    System.Windows.Forms.MessageBoxIcon.None,
                                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                    System.Windows.Forms.MessageBoxOptions.ServiceNotification);
            }
        }
    }
}
