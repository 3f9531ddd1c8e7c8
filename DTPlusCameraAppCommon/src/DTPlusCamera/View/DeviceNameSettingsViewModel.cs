/*
 * Lets the user rename the selected module. The entered name is checked with CameraNameModel, then
 * sent by DeviceNameSetupExecuter.Exec to the module's IP address inside a modal progress window,
 * and any exception captured there becomes a message afterwards. On success the name is stored in
 * AppConfig as the next default, the static settingsDone flag is set and the dialog closes.
 */
namespace DTPlusCamera.View
{
    using System;
    using System.Net.Sockets;
    using Caliburn.Micro;

    using DTPlusCameraAppCommon.View;
    using DTPlusCameraCommon.Common.Exceptions;
    using DTPlusCameraCommon.Data;
    using DTPlusCameraCommon.Command;
    using DTPlusCameraCommon.Common.Config;
    using DTPlusCameraCommon.Common.Log;
    using DTPlusCameraCommon.Common.Message;
    using System.IO;

    /// <summary>
    /// デバイス名設定画面の表示を行うためのクラスです。
    /// </summary>
    public class DeviceNameSettingsViewModel : Screen, IDeviceNameSettingsViewModel
    {

        /// <summary>
        /// Screen label used in the constructor's log entry.
        /// </summary>
        const string FormName = "デバイス名設定画面";

        // フィールド変数
        private string _deviceName;
        private string _inputDeviceName;
        /// <summary>
        /// Module list view model from the constructor; its only use is refreshing the selected
        /// module's state before the busy checks.
        /// </summary>
        private ModuleListViewModel VMObj;

        // プロパティ変数


        public static Boolean settingsDone { get; private set; }

        /// <summary>
        /// 選択中のモジュールの機器名を保持します。
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                NotifyOfPropertyChange("DeviceName");
            }
        }

        /// <summary>
        /// 入力値を取得。
        /// </summary>
        public string InputDeviceName
        {
            get { return _inputDeviceName; }
            set
            {
                _inputDeviceName = value;
                NotifyOfPropertyChange("InputDeviceName");
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeviceNameSettingsViewModel(ModuleListViewModel obj_)
        {

            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

            // DeviceName shows the module's current name; the input starts from the last name this
            // dialog set successfully, which SetDeviceNameSettings saves.
            this.DeviceName = WipModuleManager.SelectedModule.DeveiceName;
            this.InputDeviceName = AppConfig.Values.PrevSettingsModuleName;

            // settingsDone is static and shared by all instances, so each new dialog resets it and
            // it reflects only the latest dialog's result.
            settingsDone = false;

            this.VMObj = obj_;

        }


        /// <summary>
        /// デバイス名の設定処理。
        /// </summary>
        public void SetDeviceNameSettings()
        {


            // The empty check runs first, so VerifyDeviceName is never given null or an empty
            // string.
            if (string.IsNullOrEmpty(this.InputDeviceName))
            {

                MsgUtil.ShowMessage("値が設定されていません。");
                return;

            }

            // A rejected name shows VerifyDeviceNameDescription, which lists the allowed length
            // and characters.
            if (!CameraNameModel.VerifyDeviceName(InputDeviceName))
            {
                MsgUtil.ShowErrorMessage("機器名の文字数と使用できる文字は次の通りです。\n\n" + CameraNameModel.VerifyDeviceNameDescription);
                return;
            }

            // The state update must come before the three busy checks that read it; each check
            // returns with no message from this method and leaves the dialog open.
            this.VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);

            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning()) return;

            if (WipModuleManager.SelectedModule.IsFileDownloadRunning()) return;

            if (WipModuleManager.SelectedModule.IsStreaming()) return;


            // Exceptions thrown inside the work delegate are kept here and handled after
            // ShowDialog returns; only these three types are captured.
            DTPlusCameraCommonException liotException = null;
            SocketException soketException = null;
            IOException ioException = null;

            // 処理中画面の表示。
            WindowManager wm = new WindowManager();

            ProgressWindowViewModel progressWindow = new ProgressWindowViewModel("設定変更中", 100,
                delegate(ProgressWindowViewModel progress)
                {
                    try
                    {

                        // ブリッジに機器名を設定
                        DeviceNameSetupExecuter.Exec(
                             WipModuleManager.SelectedModule.IPAddress,
                            this.InputDeviceName
                            );

                    }
                    catch (DTPlusCameraCommonException lce)
                    {
                        liotException = lce;
                    }
                    catch (SocketException se)
                    {
                        soketException = se;
                    }
                    catch (IOException ioe)
                    {
                        ioException = ioe;
                    }
                }
            );

            progressWindow.Text = "しばらくお待ちください…";
            progressWindow.IsMarquee = true;
            // The work delegate never reads progress.IsCanceling, so the cancel button is hidden.
            progressWindow.CancelVisibility = System.Windows.Visibility.Collapsed;

            // ShowDialog blocks until the progress window closes, so the captured exceptions are
            // set before the checks below read them.
            wm.ShowDialog(progressWindow);

            // Codes other than UPDATE_DATA_SETTING_ERROR get the generic unknown-error text; each
            // error branch returns with settingsDone still false and the dialog open.
            if (liotException != null)
            {

                string logText = "";
                string displayMes = "";

                if (liotException.id == DTPlusCameraCommonException.ExceptionCode.UPDATE_DATA_SETTING_ERROR)
                {

                    logText = "機器名設定処理中にエラーが発生しました。";
                    displayMes = "機器名設定処理中にエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";

                }
                else
                {

                    logText = "不明なエラーが発生しました。";
                    displayMes = "不明なエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                }

                LogUtil.Error(logText, liotException);
                MsgUtil.ShowMessage(displayMes);
                return;

            }
            else if (soketException != null)
            {

                // Socket and IO failures are logged with the same timeout prefix and show the same
                // network message.
                LogUtil.Error("タイムアウト発生：", soketException);
                MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }
            else if (ioException != null)
            {

                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }
            else
            {

                // Only a successful update stores the name and saves the config, which is what the
                // constructor prefills next time.
                AppConfig.Values.PrevSettingsModuleName = this.InputDeviceName;
                AppConfig.Save(AppConfigDefines.SettingsFilePath);

                MsgUtil.ShowMessage("機器名の設定処理が完了しました。");

                // Set before TryClose so it already holds true once the dialog has closed.
                settingsDone = true;

                TryClose(null);

            }
        }

        /// <summary>
        /// モーダレスダイアログを閉じます。
        /// </summary>
        public void Cancel()
        {

            // Closing here leaves settingsDone at false, as the constructor set it.
            TryClose(null);
        }

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
        }
    }
}
