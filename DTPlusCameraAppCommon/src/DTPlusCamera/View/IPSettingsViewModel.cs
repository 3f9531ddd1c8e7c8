/*
 * Backs the IP settings dialog. On construction it reads the selected module's configured address,
 * then collects either four validated octets or a DHCP choice, and on OK sends the change to the
 * selected module while a modal progress window is shown. Both network calls run inside lambdas
 * handed to a progress view model, and their results and exceptions are held in locals that are
 * examined only after ShowDialog returns. A change is sent only if the module is not updating
 * firmware, downloading files or streaming. The static settingsDone flag records success for code
 * that reads it after the dialog closes.
 */
using System;
using System.Windows;

using System.Text.RegularExpressions;

using Caliburn.Micro;
using System.Net.Sockets;
using System.IO;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraAppCommon.View;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Common.Message;

namespace DTPlusCamera.View
{
	public class IPSettingsViewModel : Screen, IIPSettingsViewModel
	{
        /// <summary>
        /// Screen name passed to the constructor's log entry.
        /// </summary>
        private const string FormName = "IP設定画面";
        private string _currentIP;
        private string _iPOctet1;
        private string _iPOctet2;
        private string _iPOctet3;
        private string _iPOctet4;
        /// <summary>
        /// Value sent to the module: either the literal "DHCP" or a dotted address built from the
        /// octets; it is rebuilt on every OK click.
        /// </summary>
        private string IPToSet = "";
        private bool _DHCPSelected;

        /// <summary>
        /// List view model supplied by the constructor; SetIPSettings calls it before the busy
        /// checks, so it must be set by then.
        /// </summary>
        private ModuleListViewModel VMObj;

        /// <summary>
        /// IP設定完了フラグ
        /// </summary>
        public static bool settingsDone
        {//自分(設定済みフラグ)をリターンする。
            // Static, so one flag is shared by every instance: the constructor resets it to false,
            // only a successful SetIPSettings sets it true, and Cancel and every error path leave
            // it false.
            get;
            private set;
        }

        /// <summary>
        /// プロパティ「現在のIP」（バインド先：現在のIP表示テキストボックス）
        /// </summary>
        /// <remarks>現在のIPを表す。</remarks>
        public string CurrentIP
        {
            get
            {
                return _currentIP;
            }
            set
            {
                _currentIP = value;
                NotifyOfPropertyChange("CurrentIP");
            }
        }
        /// <summary>
        /// プロパティ「IP第一オクテット」（バインド先：IPアドレス第一オクテットテキストボックス）
        /// </summary>
        /// <remarks>IPアドレスに指定された第一オクテットの値を表す。</remarks>
        public string IPOctet1
        {
            get
            {
                return _iPOctet1;
            }
            set
            {
                // 入力チェック（不正な値は未入力として扱う）
                if (!IsValidIpNumber(value))
                {
                    // An invalid entry clears the stored octet instead of keeping the last good
                    // value, so SetIPSettings reports the field as missing; for example "256" and
                    // "1a" both end up as null. The other three octet setters follow the same
                    // rule.
                    _iPOctet1 = null;
                    return;
                }

                _iPOctet1 = value;
                NotifyOfPropertyChange("IPOctet1");
            }
        }

        /// <summary>
        /// プロパティ「IP第二オクテット」（バインド先：IPアドレス第二オクテットテキストボックス）
        /// </summary>
        /// <remarks>IPアドレスに指定された第二オクテットの値を表す。</remarks>
        public string IPOctet2
        {
            get
            {
                return _iPOctet2;
            }
            set
            {
                // 入力チェック（不正な値は未入力として扱う）
                if (!IsValidIpNumber(value))
                {
                    _iPOctet2 = null;
                    return;
                }

                _iPOctet2 = value;
                NotifyOfPropertyChange("IPOctet2");
            }
        }

        /// <summary>
        /// プロパティ「IP第三オクテット」（バインド先：IPアドレス第三オクテットテキストボックス）
        /// </summary>
        /// <remarks>IPアドレスに指定された第三オクテットの値を表す。</remarks>
        public string IPOctet3
        {
            get
            {
                return _iPOctet3;
            }
            set
            {
                // 入力チェック（不正な値は未入力として扱う）
                if (!IsValidIpNumber(value))
                {
                    _iPOctet3 = null;
                    return;
                }

                _iPOctet3 = value;
                NotifyOfPropertyChange("IPOctet3");
            }
        }

        /// <summary>
        /// プロパティ「IP第四オクテット」（バインド先：IPアドレス第四オクテットテキストボックス）
        /// </summary>
        /// <remarks>IPアドレスに指定された第四オクテットの値を表す。</remarks>
        public string IPOctet4
        {
            get
            {
                return _iPOctet4;
            }
            set
            {
                // 入力チェック（不正な値は未入力として扱う）
                if (!IsValidIpNumber(value))
                {
                    _iPOctet4 = null;
                    return;
                }

                _iPOctet4 = value;
                NotifyOfPropertyChange("IPOctet4");
            }
        }

        /// <summary>
        /// プロパティ「DHCP選択状態」（バインド先：DHCPチェックボックス）
        /// </summary>
        /// <remarks>DHCPチェックボックスの選択状態を表す。</remarks>
        public bool DHCPSelected
        {
            get
            {
                return _DHCPSelected;
            }
            set
            {
                _DHCPSelected = value;
                NotifyOfPropertyChange("DHCPSelected");
            }
        }

        // コンストラクタ
        public IPSettingsViewModel(ModuleListViewModel obj_)
        {
            // ログ
            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

            // Reset here because the flag is static and could still be true from an earlier
            // dialog.
            settingsDone = false;

            // Shows a modal progress window during construction to read the module's address; if
            // that fails, CurrentIP becomes an empty string.
            CurrentIP = FetchCurrentIP();

            VMObj = obj_;
        }

        /// <summary>
        /// IP設定処理
        /// </summary>
        /// <remarks>「OK」ボタンがクリックされた時の処理。IP設定コマンドを送信し、DBOX+CameraのIP設定を更新する。</remarks>
        public void SetIPSettings()
        {
            // DHCP takes precedence, so the octet fields are ignored even when they are empty or
            // invalid.
            if (DHCPSelected == true)
            {
                IPToSet = "DHCP";
            }
            else
            {
                // Null here also covers octets that the setters cleared as invalid, so bad input
                // stops the request at this point with a message.
                if (string.IsNullOrEmpty(IPOctet1) || string.IsNullOrEmpty(IPOctet2) ||
                    string.IsNullOrEmpty(IPOctet3) || string.IsNullOrEmpty(IPOctet4))
                {
                    // IPアドレスが入力されていない場合
                    MsgUtil.ShowMessage("IPアドレスの未入力の項目があります。");
                    return;
                }

                IPToSet = string.Format("{0}.{1}.{2}.{3}", IPOctet1, IPOctet2, IPOctet3, IPOctet4);
            }

            // Runs before the busy checks below, which query the same selected module.
            VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);

            // Each busy check returns silently: nothing is sent, the dialog stays open and
            // settingsDone stays false.
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning() == true)
            {
                // 確認事項として何も表示しない
                return;
            }

            if (WipModuleManager.SelectedModule.IsFileDownloadRunning() == true)
            {
                // 確認事項として何も表示しない
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming() == true)
            {
                // 確認事項として何も表示しない
                return;
            }

            
            // The lambda cannot throw back into this method, so each handled exception type is
            // kept in its own local and checked after the dialog closes; because there is one try
            // block, at most one of them is set.
            DTPlusCameraCommonException rliotException = null;//IP設定でエラーが出た時に格納する変数/IP設定処理のエラー情報用
            SocketException socketException = null;//IP設定でエラーが出た時に格納する変数
            IOException ioException = null;


            //IP設定要求実行
            WindowManager windowMgr = new WindowManager();//実行中メッセージ表示用
            var viewModel = new ProgressWindowViewModel("設定変更中", 100,
                                                         progress =>
                                                         {
                                                             try
                                                             {
                                                                 // Addresses the module by its current IP and passes
                                                                 // IPToSet as the new value.
                                                                 ChangeFixedIPExecuter.Exec(WipModuleManager.SelectedModule.IPAddress, IPToSet);//IP設定処理
                                                             }
                                                             catch (DTPlusCameraCommonException ex)
                                                             {
                                                                 rliotException = ex;
                                                             }
                                                             catch (SocketException ex)
                                                             {
                                                                 socketException = ex;
                                                             }
                                                             catch (IOException ex)
                                                             {
                                                                 ioException = ex;
                                                             }
                                                         });
            viewModel.Text = "しばらくお待ちください…";
            viewModel.IsMarquee = true;
            viewModel.CancelVisibility = Visibility.Collapsed;
            // ShowDialog blocks until the progress window closes; only then are the captured
            // exceptions inspected.
            windowMgr.ShowDialog(viewModel);



            // Checked in this order: command error, then socket error, then I/O error. Each path
            // logs, shows a message and returns without setting the flag or closing the dialog, so
            // the dialog stays open.
            if (rliotException != null)//IP設定処理実行中にエラー発生
            {//socket接続エラー以外
                string logOutput = "";
                string msg = "";

                // Only RliotError gets the processing-error text; any other code gets the
                // unknown-error text.
                if (rliotException.id == DTPlusCameraCommonException.ExceptionCode.RliotError)
                {
                    logOutput = "IP設定処理中にエラーが発生しました。";
                    msg = "IP設定処理中にエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                }
                else //DTPlusCameraCommonException.ExceptionCode.Unknownは含む
                {
                    logOutput = "不明なエラーが発生しました。";
                    msg = "不明なエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                }
                LogUtil.Error(logOutput, rliotException);//エラーログを出力

                MsgUtil.ShowMessage(msg);//エラーメッセージを表示
                return;
            }
            else if (socketException != null)//IP設定処理実行中にエラー発生
            {//socket接続エラー

                LogUtil.Error("タイムアウト発生：" , socketException);//エラーログを出力

                MsgUtil.ShowMessage("IP設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");//エラーメッセージを表示
                return; //何もしない
            }
            else if (ioException != null)//IP設定処理実行中にエラー発生
            {//socket接続エラー

                // An I/O failure is treated like a socket failure and shows the same network
                // message to the user.
                LogUtil.Error("タイムアウト発生：", ioException);//エラーログを出力

                MsgUtil.ShowMessage("IP設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");//エラーメッセージを表示
                return; //何もしない
            }


            MsgUtil.ShowMessage("IPの設定処理が完了しました。");

            // Set before TryClose so that code reading the flag once the dialog has closed sees
            // the success.
            settingsDone = true;

            TryClose();//ここでIP設定済みフラグをたてて画面を閉じる
        }

        /// <summary>
        /// IP設定処理の中止処理（ウィンドウを閉じる処理）
        /// </summary>
        /// <remarks>「Cancel」ボタンがクリックされた時の処理。ウィンドウを閉じる。</remarks>
        public void Cancel()
        {
            // Closes without touching settingsDone, which therefore keeps the false value set by
            // the constructor.
            TryClose();
        }

        protected override void OnDeactivate(bool close)//画面を閉じる処理（閉じる直前に実行される処理）
        {//未使用

            base.OnDeactivate(close);
        }

        /// <summary>
        /// IPアドレスの形式チェック
        /// </summary>
        /// <param name="value">指定された値</param>
        /// <returns>true:問題無い、false:問題あり</returns>
        /// <remarks>0～255の数字であるか確認する。</remarks>
        private bool IsValidIpNumber(string value)
        {
            // 数字であることを確認
            if (!Regex.IsMatch(value, @"^[0-9]{1,3}$"))
            {
                // The pattern allows only one to three ASCII digits, so signs, spaces and empty
                // strings fail here; for example "-1" and "1000" are rejected.
                return false;
            }

            // 範囲に収まってるか
            if (int.Parse(value) < 0 || 255 < int.Parse(value))
            {
                // Three digits can still exceed a byte, as in "256" or "999", and this range check
                // rejects them; int.Parse cannot fail once the pattern has matched.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 現在のIPの取得
        /// </summary>
        /// <returns>現在のIP</returns>
        /// <remarks>現在のDBOX+Cameraに設定されているIPを取得する。</remarks>
        private string FetchCurrentIP()
        {
            LogUtil.Debug("設定されているIPの取得 開始");
            // IPの取得
            string result = null;
            // 実行中ウィンドウ（プログレスバー）の表示
            var windowMgr = new WindowManager();
            // Any exception from the query is logged inside the lambda and leaves result null,
            // which is the only failure signal checked after the dialog closes.
            var viewModel = new ProgressWindowViewModel("設定されているIPの取得中", 100,
                                                         progress =>
                                                         {
                                                             try
                                                             {
                                                                 result = FixedIPQuery.Exec(WipModuleManager.SelectedModule.IPAddress);
                                                             }
                                                             catch (Exception ex)
                                                             {
                                                                 LogUtil.Error("設定されているIPの取得中にエラーが発生しました。", ex);
                                                             }
                                                         });
            viewModel.CancelVisibility = Visibility.Collapsed;
            viewModel.IsMarquee = true;
            windowMgr.ShowDialog(viewModel);
            
            // Null covers both a caught exception and a query that returned null; the empty string
            // returned in that case becomes CurrentIP.
            if (result == null)
            {
                // 何らかのエラーが発生
                MsgUtil.ShowErrorMessage("設定されているIPの取得中にエラーが発生しました。");
                return "";
            }

            LogUtil.Info(string.Format("設定されているIP得:{0}", result));
            return result;
        }
    }
}
