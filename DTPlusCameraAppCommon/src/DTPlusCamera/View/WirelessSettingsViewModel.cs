/*
 * Backs the wireless LAN settings dialog for the selected module. On opening, it fills the inputs
 * with the SSID and decoded password saved from the last successful setting, and asks the device
 * for its current SSID behind a progress dialog. SetWifiSettings validates the inputs and refuses
 * while the module is updating firmware, downloading or streaming. It then sends the settings
 * inside a progress dialog and reports any captured exception afterwards. Only a full success
 * saves the inputs back to the settings file, sets the static settingsDone flag and closes with a
 * true result.
 */
using Caliburn.Micro;
using DTPlusCameraAppCommon.View;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Crypto;
using DTPlusCameraCommon.Data;
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// 無線LAN設定画面のViewModelです。
    /// </summary>
    public class WirelessSettingsViewModel : Screen, IWirelessSettingsViewModel
    {
        #region Public Static Properties
        /// <summary>
        /// 無線LAN設定が完了したかどうか
        /// </summary>
        public static bool settingsDone { get; private set; }
        #endregion

        #region Public Properties

        /// <summary>設定するSSID</summary>
        public string InputSSID
        {
            get { return _inputSSID; }
            set 
            {
                _inputSSID = value;
                NotifyOfPropertyChange("InputSSID");
            }
        }

        /// <summary>設定するパスワード</summary>
        public string InputPassword
        {
            get { return _inputPassword; }
            set
            {
                _inputPassword = value;
                NotifyOfPropertyChange("InputPassword");
            }
        }

        /// <summary>設定されているSSID</summary>
        public string CurrentSSID
        {
            get { return _currentSSID; }
            set
            {
              _currentSSID = value;                
                NotifyOfPropertyChange("CurrentSSID");
            }
        }
        private ModuleListViewModel VMObj;
        #endregion

        #region Constructor
        /// <summary>
        /// 無線LAN設定画面のViewModelクラスのコンストラクタです。
        /// </summary>
        /// <param name="obj_">ModuleListViewModelのインスタンス</param>
        public WirelessSettingsViewModel(ModuleListViewModel obj_)
        {
            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");
            InputSSID = AppConfig.Values.PrevSettingsSSID;
            // The stored value is the output of CryptoUtil.EncToBase64 written by SetWifiSettings,
            // and the matching CryptoUtil.DecFromBase64 is applied here to fill the input.
            InputPassword = CryptoUtil.DecFromBase64(AppConfig.Values.PrevSettingsPassword);
            // settingsDone is static, so it reflects the most recent dialog of this type. It is
            // reset here and set true only at the end of a successful SetWifiSettings, and other
            // code can read it after the dialog closes.
            settingsDone = false;
            // FetchCurrentSSID blocks the constructor behind a modal progress dialog and queries
            // the selected module's address, not anything taken from obj_.
            CurrentSSID = FetchCurrentSSID();
            // ModuleListViewModelのインスタンス保持
            VMObj = obj_;
            // An empty string covers both a failed query, which FetchCurrentSSID maps to empty,
            // and a device that reports an empty SSID; either way the failure text is shown.
            if(string.IsNullOrEmpty(CurrentSSID))
            {
                CurrentSSID = "SSIDの取得に失敗しました";
            }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// 無線LAN設定を行います。
        /// </summary>
        public void SetWifiSettings()
        {
            // 未入力チェック
            if (string.IsNullOrEmpty(InputSSID) || string.IsNullOrEmpty(InputPassword))
            {
                // The checks run in this order: empty fields, SSID rule, password rule, then
                // device state. The first one that fails decides the message, and nothing is sent.
                MsgUtil.ShowMessage("値が設定されていません。");
                return;
            }
            // SSIDの検証
            if(!CameraNameModel.VerifySSID(InputSSID))
            {
                MsgUtil.ShowErrorMessage("SSID の文字数と使用できる文字は次の通りです。\n\n" + CameraNameModel.VerifySSIDDescription);
                return;
            }
            if(!CameraNameModel.VerifyPassword(InputPassword))
            {
                MsgUtil.ShowErrorMessage("パスワード の文字数と使用できる文字は次の通りです。\n\n" + CameraNameModel.VerifyPasswordDescription);
                return;
            }

            // 対象モデルの実行状態を更新する。
            VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            // The state is refreshed right before these checks so they reflect the module's
            // current state. Any of the three conditions ends the method without sending.
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning()) { return; }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning()) { return; }
            if (WipModuleManager.SelectedModule.IsStreaming()) { return; }

            // The delegate captures these locals, and they are read after the dialog closes. Each
            // catch ends the delegate, so at most one is set per run.
            DTPlusCameraCommonException rliotException = null;
            SocketException socketException = null;
            IOException ioException = null;
            // 処理画面を表示する。
            var manager = new WindowManager();
            ProgressWindowViewModel vm = new ProgressWindowViewModel("設定変更中"
                                        , 100
                                        , progress =>
                                          {
                                              try
                                              {
                                                  // The address and both inputs are read when the
                                                  // delegate runs. Exceptions of other types are not
                                                  // captured by these catches.
                                                  WifiSetupExecuter.Exec(WipModuleManager.SelectedModule.IPAddress
                                                                         , InputSSID
                                                                         ,InputPassword);
                                              }
                                              catch (DTPlusCameraCommonException re)
                                              {
                                                  rliotException = re;
                                              }
                                              catch (SocketException se)
                                              {
                                                  socketException = se;
                                              }
                                              catch (IOException ioe)
                                              {
                                                  ioException = ioe;
                                              }
                                          }
                                        );

            // ダイアログ画面表示
            vm.Text = "しばらくお待ちください…";
            vm.IsMarquee = true;
            vm.CancelVisibility = Visibility.Collapsed;
            manager.ShowDialog(vm);

            // 例外発生時処理
            if (rliotException != null)
            {
                string detailMessage = "";
                string errorMessage = "";
                // Only WIFI_SETTING_ERROR gets the specific message; any other code carried by
                // DTPlusCameraCommonException is reported as an unknown error.
                if (rliotException.id == DTPlusCameraCommonException.ExceptionCode.WIFI_SETTING_ERROR)
                {
                    detailMessage = "無線LAN設定処理中にエラーが発生しました。";
                    errorMessage = "無線LAN設定処理中にエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                }
                else
                {
                    detailMessage = "不明なエラーが発生しました。";
                    errorMessage = "不明なエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                }
                LogUtil.Error(detailMessage, rliotException);
				MsgUtil.ShowMessage(errorMessage);
                return;
            }
            // SocketException and IOException are reported alike. Both return before the config
            // save, so the previously saved SSID and password stay unchanged.
            if(socketException != null)
            {
                LogUtil.Error("タイムアウト発生：", socketException);
                MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            if(ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }

            // レコードにSSID、パスワードを追加して保存
            AppConfig.Values.PrevSettingsSSID = InputSSID;
            // Values are saved only after the device call finished without a captured exception.
            // The password is stored as CryptoUtil.EncToBase64 output, which the constructor
            // decodes next time.
            AppConfig.Values.PrevSettingsPassword = CryptoUtil.EncToBase64(InputPassword);
            // Writes the updated values to the file at AppConfigDefines.SettingsFilePath, which
            // the constructor's AppConfig.Values reads draw on.
            AppConfig.Save(AppConfigDefines.SettingsFilePath);

            MsgUtil.ShowMessage("無線LAN設定処理が完了しました。");
            settingsDone = true;
            // settingsDone is set before closing. TryClose(true) gives the dialog a true result,
            // unlike Cancel, which closes without passing a result.
            TryClose(true);
            
        }       

        /// <summary>
        /// 閉じるボタンクリック処理を行われた時の処理です。
        /// </summary>
        public void Cancel()
        {
            TryClose();                         
        }

        /// <summary>
        /// Only forwards to the base class; this screen starts no background loops that would need
        /// stopping.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }                        
        #endregion

        #region Private Variables
        /// <summary>フォーム名</summary>
        private const string FormName = "無線LAN設定画面";

        /// <summary>入力されたSSID</summary>
        private string _inputSSID;

        /// <summary>入力されたパスワード</summary>
        private string _inputPassword;
        
        /// <summary>現在設定されているSSID</summary>
        private string _currentSSID;
        #endregion

        #region Private Method
        /// <summary>
        /// 現在設定されているSSIDを取得します
        /// </summary>
        /// <returns></returns>
        private string FetchCurrentSSID()
        {
            LogUtil.Debug("設定されているSSIDの取得 開始");
            string ret = null;
            // 処理画面を表示する。
            var manager = new WindowManager();
            ProgressWindowViewModel vm = new ProgressWindowViewModel("設定されているSSIDの取得中"
                                        , 100
                                        , progress =>
                                        {
                                            try
                                            {
                                                // Any exception is logged and swallowed, which
                                                // leaves ret null; the check below turns that into
                                                // an error message and an empty string.
                                                ret = WifiSetupQuery.Exec(WipModuleManager.SelectedModule.IPAddress);
                                            }
                                            catch (Exception e)
                                            {
                                                LogUtil.Error("設定されているSSIDの取得中にエラーが発生しました。", e);
                                            }
                                        }
                                        );
            // ダイアログ画面表示
            vm.CancelVisibility = Visibility.Collapsed;
            vm.IsMarquee = true;
            manager.ShowDialog(vm);

            if (ret == null)
            {
                MsgUtil.ShowErrorMessage("設定されているSSIDの取得中にエラーが発生しました。");
                return "";
            }
            LogUtil.Info(string.Format("設定されているSSID得:{0}", ret));

            return ret;
        }
        #endregion 
    }
}
