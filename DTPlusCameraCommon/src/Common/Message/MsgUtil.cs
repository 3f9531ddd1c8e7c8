/*
 * Shows Windows Forms message boxes that come up in front of other windows, on the screen where
 * this process's main window is. Every overload follows the same steps: create a throwaway Form,
 * make it top-most, place it at that screen's top-left corner and pass it as owner to
 * MessageBox.Show. It then clears TopMost before the form and the Process object are disposed.
 * This code never shows the owner form itself; only its top-most flag and position affect the box.
 * The two ShowVerifyMessage overloads return the button the user picked, while the others discard
 * it.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace DTPlusCameraCommon.Common.Message
{
    /// <summary>
    /// メッセージ表示ユーティリティクラス。
    /// </summary>
    public static class MsgUtil
    {
        /// <summary>
        /// メッセージボックスを表示する。
        /// </summary>
        /// <param name="msg_">表示するメッセージ</param>
        public static void ShowMessage(string msg_)
        {
            // メッセージボックスを最前面に表示させるためにフォームを用いる
            using (var form = new Form())
            {
                // GetCurrentProcess returns a Process object that holds OS resources, so the using
                // block disposes it as soon as the main window handle has been read.
                using (var currentProc = Process.GetCurrentProcess())
                {
                    //メインウィンドウの取得とスクリーン
                    var currentScreen = Screen.FromHandle(currentProc.MainWindowHandle);

                    // An owner with TopMost set keeps the owned message box above other
                    // applications' windows, so it does not open hidden behind them.
                    form.TopMost = true;//フォームを最前面に表示
                    form.StartPosition = FormStartPosition.Manual;//フォームの座標を指定するための設定
                    // Bounds.Location is the screen's top-left in virtual-desktop coordinates,
                    // e.g. (1920, 0) for a monitor to the right of a 1920-pixel-wide primary one,
                    // so the owner and the box land on the application's monitor.
                    form.Location = currentScreen.Bounds.Location;//フォーム座標指定
                    // MessageBox.Show blocks until the user closes the box, and this overload
                    // ignores its result.
                    MessageBox.Show(form, msg_);
                    form.TopMost = false;
                }
            }
        }

        /// <summary>
        /// メッセージボックスを表示する。
        /// </summary>
        /// <param name="msg_">表示するメッセージ</param>
        /// <param name="title_">メッセージボックスのタイトル。</param>
        /// <param name="btn_">表示するボタン。</param>
        /// <param name="ico_">アイコン。</param>
        /// <param name="defaultBtn_">最初にフォーカスがあるボタン。</param>
        /// <param name="opt_">メッセージ オプション。</param>
        public static void ShowMessage(string msg_, string title_, MessageBoxButtons btn_, MessageBoxIcon ico_, MessageBoxDefaultButton defaultBtn_, MessageBoxOptions opt_)
        {
            // メッセージボックスを最前面に表示させるためにフォームを用いる
            using (var form = new Form())
            {
                using (var currentProc = Process.GetCurrentProcess())
                {
                    //メインウィンドウの取得とスクリーン
                    var currentScreen = Screen.FromHandle(currentProc.MainWindowHandle);

                    form.TopMost = true;//フォームを最前面に表示
                    form.StartPosition = FormStartPosition.Manual;//フォームの座標を指定するための設定
                    form.Location = currentScreen.Bounds.Location;//フォーム座標指定
                    // The options are passed through unchanged; WinForms throws ArgumentException
                    // when ServiceNotification or DefaultDesktopOnly is combined with an owner
                    // window, as it is here.
                    MessageBox.Show(form, msg_, title_, btn_, ico_, defaultBtn_, opt_);
                    form.TopMost = false;
                }
            }
        }

        /// <summary>
        /// メッセージボックスを表示する。
        /// </summary>
        /// <param name="msg_">表示するメッセージ</param>
        /// <param name="title_">メッセージボックスのタイトル。</param>
        /// <param name="btn_">表示するボタン。</param>
        /// <param name="ico_">アイコン。</param>
        public static void ShowMessage(string msg_, string title_, MessageBoxButtons btn_, MessageBoxIcon ico_)
        {
            // メッセージボックスを最前面に表示させるためにフォームを用いる
            using (var form = new Form())
            {
                using (var currentProc = Process.GetCurrentProcess())
                {
                    //メインウィンドウの取得とスクリーン
                    var currentScreen = Screen.FromHandle(currentProc.MainWindowHandle);

                    form.TopMost = true;//フォームを最前面に表示
                    form.StartPosition = FormStartPosition.Manual;//フォームの座標を指定するための設定
                    form.Location = currentScreen.Bounds.Location;//フォーム座標指定
                    // Same steps as the one-argument overload, but the caller chooses the title,
                    // buttons and icon; the pressed button is still discarded.
                    MessageBox.Show(form, msg_, title_, btn_, ico_);
                    form.TopMost = false;
                }
            }
        }

        /// <summary>
        /// エラーメッセージボックスを表示する。
        /// </summary>
        /// <param name="msg_">表示するメッセージ</param>
        public static void ShowErrorMessage(string msg_)
        {
            // メッセージボックスを最前面に表示させるためにフォームを用いる
            using (var form = new Form())
            {
                using (var currentProc = Process.GetCurrentProcess())
                {
                    //メインウィンドウの取得とスクリーン
                    var currentScreen = Screen.FromHandle(currentProc.MainWindowHandle);

                    form.TopMost = true;//フォームを最前面に表示
                    form.StartPosition = FormStartPosition.Manual;//フォームの座標を指定するための設定
                    form.Location = currentScreen.Bounds.Location;//フォーム座標指定
                    // Title and buttons are fixed: a single OK button with the error icon, titled
                    // エラー.
                    MessageBox.Show(form, msg_, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    form.TopMost = false;
                }
            }
        }

        /// <summary>
        /// 確認メッセージボックスを表示する。
        /// </summary>
        /// <param name="msg_">表示するメッセージ</param>
        /// <param name="title_">メッセージボックスのタイトル。</param>
        /// <param name="btn_">表示するボタン。</param>
        /// <param name="ico_">アイコン。</param>
        /// <param name="defaultBtn_">最初にフォーカスがあるボタン。</param>
        /// <returns>メッセージボックスで選択されたボタン</returns>
        public static DialogResult ShowVerifyMessage(string msg_, string title_, MessageBoxButtons btn_, MessageBoxIcon ico_, MessageBoxDefaultButton defaultBtn_)
        {
            // Starts as None but is always overwritten by MessageBox.Show's return value; if Show
            // throws, the exception leaves this method instead of None being returned.
            DialogResult result = DialogResult.None;

            // メッセージボックスを最前面に表示させるためにフォームを用いる
            using (var form = new Form())
            {
                using (var currentProc = Process.GetCurrentProcess())
                {
                    //メインウィンドウの取得とスクリーン
                    var currentScreen = Screen.FromHandle(currentProc.MainWindowHandle);

                    form.TopMost = true;//フォームを最前面に表示
                    form.StartPosition = FormStartPosition.Manual;//フォームの座標を指定するための設定
                    form.Location = currentScreen.Bounds.Location;//フォーム座標指定
                    // The returned DialogResult names the pressed button, e.g. Yes or No when btn_
                    // is MessageBoxButtons.YesNo.
                    result = MessageBox.Show(form, msg_, title_, btn_, ico_, defaultBtn_);
                    form.TopMost = false;
                }
            }

            return  result;
        }

        /// <summary>
        /// 確認メッセージボックスを表示する。
        /// </summary>
        /// <param name="msg_">表示するメッセージ</param>
        /// <param name="title_">メッセージボックスのタイトル。</param>
        /// <param name="btn_">表示するボタン。</param>
        /// <param name="ico_">アイコン。</param>
        /// <returns>メッセージボックスで選択されたボタン</returns>
        public static DialogResult ShowVerifyMessage(string msg_, string title_, MessageBoxButtons btn_, MessageBoxIcon ico_)
        {
            DialogResult result = DialogResult.None;

            // メッセージボックスを最前面に表示させるためにフォームを用いる
            using (var form = new Form())
            {
                using (var currentProc = Process.GetCurrentProcess())
                {
                    //メインウィンドウの取得とスクリーン
                    var currentScreen = Screen.FromHandle(currentProc.MainWindowHandle);

                    form.TopMost = true;//フォームを最前面に表示
                    form.StartPosition = FormStartPosition.Manual;//フォームの座標を指定するための設定
                    form.Location = currentScreen.Bounds.Location;//フォーム座標指定
                    // Same as the other overload except that no default button is given, so
                    // MessageBox puts the focus on the first button.
                    result = MessageBox.Show(form, msg_, title_, btn_, ico_);
                    form.TopMost = false;
                }
            }

            return result;
        }

    }
}
