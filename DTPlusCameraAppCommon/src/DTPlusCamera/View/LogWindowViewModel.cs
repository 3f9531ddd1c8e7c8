/*
 * Backs the log display window: it holds the log text given to the constructor for the view to
 * show, closes the window on request, and lets the user save that same text to a new timestamped
 * UTF-8 file in a folder picked through a folder dialog. The folder last chosen is kept in
 * AppConfigDefines.SelectDir, so the next save opens there.
 */
using Caliburn.Micro;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using System;
using System.IO;
using System.Windows.Forms;

namespace DTPlusCamera.View
{
    /// <summary>
    /// ログ表示画面のViewModelクラスです。
    /// </summary>
    public class LogWindowViewModel : Caliburn.Micro.Screen, ILogWindowViewModel
    {
        #region Public Properties

        /// <summary>ログメッセージ表示域に表示するメッセージを設定する。</summary>
        public string LogMsg { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// ログ表示画面のViewModelクラスのコンストラクタです。
        /// </summary>
        /// <param name="msg_">ログメッセージ</param>
        public LogWindowViewModel(string msg_)
        {
            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

            // LogMsg raises no change notification, so the view shows whatever value it holds when
            // the binding reads it.
            LogMsg = msg_;

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// 閉じるボタン押下時処理を実行します。
        /// </summary>
        public void Close()
        {
            LogUtil.Info(FormName, "閉じるボタンクリック", "画面終了。");
            TryClose();
        }
        #endregion

        #region Private Variables
        /// <summary>フォーム名</summary>
        private const string FormName = "ログ表示画面";
        #endregion

        #region ログ保存機能
        /// <summary>
        /// ログ出力ファイルを出力します。
        /// </summary>
        public void OutputLogMessage()
        {
            LogUtil.Info(FormName, "ログファイル保存ボタンクリック", "ログファイル保存処理開始。");

            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                // 選択ディレクトリの初期値を設定する。
                dialog.Description = "フォルダを指定してください。";
                dialog.RootFolder = Environment.SpecialFolder.Desktop;
                // The dialog starts at the folder from the previous save, inside the Desktop root
                // set above.
                dialog.SelectedPath = AppConfigDefines.SelectDir; // ユーザが最後に参照したフォルダ
                dialog.ShowNewFolderButton = true;

                // ダイアログボックスを開きます。
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    string selectedDir = dialog.SelectedPath;
                    // The name carries the current time to the second as fourteen digits, so it
                    // only matches an existing file when two saves to one folder fall in the same
                    // second or a file already has that name.
                    string logFilePath = Path.Combine(selectedDir, string.Format("Log_{0}.txt", DateTime.Now.ToString("yyyyMMddHHmmss")));

                    // ユーザが最後に参照したフォルダを保存
                    AppConfigDefines.SelectDir = selectedDir;
                    // 上書き判定
                    if (File.Exists(logFilePath))
                    {
                        // The default button is No, so Enter keeps the existing file. Any answer
                        // other than Yes ends the save without writing, but the folder was already
                        // remembered above.
                        if (MsgUtil.ShowVerifyMessage(string.Format("{0}は既に存在します。ファイルを上書きしてもよろしいですか？", logFilePath), "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                        {
                            return;
                        }
                    }

                    // Passing false for append replaces any existing content, and Encoding.UTF8
                    // makes the writer put a byte order mark before the text. Errors while
                    // creating or writing the file are not caught here.
                    using (StreamWriter sw = new StreamWriter(logFilePath, false, System.Text.Encoding.UTF8))
                    {
                        sw.Write(LogMsg);
                    }
                    MsgUtil.ShowMessage("ログファイルの出力が完了しました。");
                }
            }
        }
        #endregion
    }
}
