/*
 * Drives the time window for one device address. The constructor starts background loops that
 * refresh the PC clock, the device clock and, when enabled, the device RTC clock about once a
 * second, then fetches the device's NTP server URL behind a modal progress dialog. The sync and
 * set buttons first refresh the selected module's state and stop if it is updating firmware,
 * downloading files or streaming. Otherwise they run the device command inside a progress dialog,
 * keep any exception in a local, and report it once the dialog closes. The loops share the
 * volatile isQueryTime flag, which closing the screen clears to stop them.
 */
using DTPlusCameraAppCommon.View;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Data;
using Caliburn.Micro;
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// 時刻同期・表示画面のViewModelです。
    /// </summary>
    public class TimeConfigViewModel : Screen, ITimeConfigViewModel
    {
        #region Public Property
        /// <summary>ウインドウのタイムゾーンの時間表示</summary>
        public string WindowsTime
        {
            get { return _windowsTime; }
            set
            {
                _windowsTime = value;
                NotifyOfPropertyChange("WindowsTime");
            }
        }

        /// <summary>映像取込装置の時刻表示</summary>
        public string DeviceTime
        {
            get { return _deviceTime; }
            set
            {
                _deviceTime = value;
                NotifyOfPropertyChange("DeviceTime");
            }
        }

        /// <summary>映像取込装置のＲＴＣ時刻表示</summary>
        public string RTCDeviceTime
        {
            get { return _rtcDeviceTime; }
            set
            {
                _rtcDeviceTime = value;
                NotifyOfPropertyChange("RTCDeviceTime");
            }
        }

        /// <summary>映像取込装置のNTP同期先URL表示/設定</summary>
        public string NtpURL
        {
            get { return _ntpURL; }
            set
            {
                _ntpURL = value;
                NotifyOfPropertyChange("NtpURL");
            }
        }

        /// <summary>
        /// Picks the source that TimeSynchronize uses. The constructor sets it to true, so NTP is
        /// used unless it is cleared.
        /// </summary>
        public bool NTPSync
        {
            get { return _ntpSync; }
            set
            {
                _ntpSync = value;
                NotifyOfPropertyChange("NtpURL");
            }
        }

        /// <summary>
        /// Consulted only when NTPSync is false.
        /// </summary>
        public bool PCSync
        {
            get { return _pcSync; }
            set
            {
                _pcSync = value;
                NotifyOfPropertyChange("NtpURL");
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// 時刻同期・表示画面のViewModelクラスのコンストラクタです。
        /// </summary>
        /// <param name="ip_">IPアドレス</param>
        /// <param name="obj_">ModuleListViewModelのインスタンス</param>
        public TimeConfigViewModel(string ip_ ,ModuleListViewModel obj_)
        {
            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");
            LogUtil.Info(string.Format("対象IP：{0}", ip_));
            
            // These placeholders are set before the loops start, so they never overwrite the
            // first poll's result or error text.
            DeviceTime = "時刻取得中";
            RTCDeviceTime = "時刻取得中";

            // Each loop checks this flag before every poll, including the first, so it must be
            // true before they start.
            isQueryTime = true;
            DispalyWindowsTimeLoop();
            // The loops receive ip_ directly rather than targetModuleIP, which is only assigned
            // below.
            DispalyTimeLoop(ip_);
            // Reads the same setting the view uses to collapse the RTC row, so the RTC loop runs
            // only when that row is visible. bool.Parse throws FormatException for any text other
            // than true or false in any letter case.
            if (bool.Parse(AppConfig.Values.RTCTimeDisplayEnabled))
            {
                DispalyRTCTimeLoop(ip_);
            }

            targetModuleIP = ip_;
            // FetchNtpURL reads targetModuleIP, so it must run after the assignment above. It
            // blocks the constructor behind a modal progress dialog and yields an empty string on
            // failure.
            NtpURL = FetchNtpURL();
            NTPSync = true;
            // ModuleListViewModelのインスタンス保持
            VMObj = obj_;

        }

        /// <summary>
        /// Caliburn calls this with close set to true when the screen closes, including through
        /// TryClose in Close. Clearing the flag lets each loop finish its current iteration and
        /// exit at its next check, so polling can go on for about one more second.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                isQueryTime = false;
            }
        }

        #endregion

        #region Public Method
        /// <summary>
        /// 同期ボタン押下時処理を行います
        /// </summary>
        public void TimeSynchronize()
        {
            LogUtil.Info(FormName, "同期ボタンクリック", "同期処理開始。");

            // 対象モデルの実行状態を更新する。
            VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            // The checks refresh and inspect WipModuleManager.SelectedModule, while the sync
            // itself goes to targetModuleIP, which was fixed at construction. Any of the three
            // conditions ends the method without syncing.
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning()) { return; }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning()) { return; }
            if (WipModuleManager.SelectedModule.IsStreaming()) { return; }

            LogUtil.Info(string.Format("同期先 ---> NTPサーバー：{0} PC:{1}", NTPSync, PCSync));

            IOException ioException = null;
            SocketException se = null;
            // The delegate captures these three locals, and they are read after the dialog closes.
            // Each catch ends the delegate, so at most one exception local is set per run.
            TimeSynchronizerConstants.SyncResult ret = TimeSynchronizerConstants.SyncResult.Error;
            // 処理画面を表示する。
            var manager = new WindowManager();
            ProgressWindowViewModel vm = new ProgressWindowViewModel("時刻同期中"
                                        , 100
                                        , progress =>
                                        {
                                            try
                                            {
                                                // NTPSync takes precedence. If both flags are false,
                                                // an InvalidOperationException is thrown, and
                                                // neither catch below handles that type.
                                                if(NTPSync)
                                                {
                                                    ret = TimeSynchronizer.Exec(targetModuleIP);
                                                }
                                                else if(PCSync)
                                                {
                                                    ret = PcTimeSynchronizer.Exec(targetModuleIP);
                                                }
                                                else
                                                {
                                                    throw new InvalidOperationException("不正な状態でURLの設定処理が呼び出されました。");
                                                }
                                            }
                                            catch (IOException e)
                                            {
                                                ioException = e;
                                            }
                                            catch (SocketException e)
                                            {
                                                se = e;
                                            }
                                        }
                                        );

            // ダイアログ画面表示
            vm.Text = "しばらくお待ちください…";
            vm.IsMarquee = true;
            vm.CancelVisibility = Visibility.Collapsed;
            // ShowDialog blocks until the progress window closes; only after that are the results
            // captured by the delegate checked.
            manager.ShowDialog(vm);

            // IOException and SocketException produce the same user message but separate log
            // entries that include the exception.
            if (ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("時刻同期処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            if (se != null)
            {
                LogUtil.Error("タイムアウト発生：", se);
                MsgUtil.ShowMessage("時刻同期処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            // Any result other than Success, including the initial Error left when no sync returned a
            // value, is reported as a failure.
            if (ret == TimeSynchronizerConstants.SyncResult.Success)
            {
                MsgUtil.ShowMessage("時刻同期処理を実行しました。");
            }
            else
            {
                MsgUtil.ShowMessage("時刻同期処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                LogUtil.Error(string.Format("時刻同期処理中にエラーが発生しました。:{0}", ret.ToString()));
                return;
            }
            LogUtil.Info(FormName, "同期ボタンクリック", "同期処理完了。");
        }

        /// <summary>
        /// 設定ボタン押下時処理を行います
        /// </summary>
        public void SetupNTPUrl()
        {
            LogUtil.Info(FormName, "設定ボタンクリック", "設定処理開始。");
            LogUtil.Info(string.Format("設定するURL ---> {0}", NtpURL));

            // 未入力チェック
            if (string.IsNullOrEmpty(NtpURL))
            {
                // An empty URL is refused before any device state is checked. An empty result from
                // FetchNtpURL therefore makes the user enter a URL first.
                MsgUtil.ShowMessage("値が設定されていません。");
                return;
            }

            // 対象モデルの実行状態を更新する。
            VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            // These are the same busy checks as in TimeSynchronize, run against the currently
            // selected module after its state is refreshed.
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning()) { return; }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning()) { return; }
            if (WipModuleManager.SelectedModule.IsStreaming()) { return; }

            IOException ioException = null;
            SocketException se = null;
            InvalidOperationException ioe = null;
            // 処理画面を表示する。
            var manager = new WindowManager();
            ProgressWindowViewModel vm = new ProgressWindowViewModel("設定処理中"
                                        , 100
                                        , progress =>
                                        {
                                            try
                                            {
                                                // NtpURL is read when the delegate runs. Exceptions
                                                // of types other than the three caught below are not
                                                // captured in these locals.
                                                NTPSetupExecuter.Exec(targetModuleIP, NtpURL);
                                            }
                                            catch (IOException e)
                                            {
                                                ioException = e;
                                            }
                                            catch (SocketException e)
                                            {
                                                se = e;
                                            }
                                            catch (InvalidOperationException e)
                                            {
                                                ioe = e;
                                            }
                                        }
                                        );

            // ダイアログ画面表示
            vm.Text = "しばらくお待ちください…";
            vm.IsMarquee = true;
            vm.CancelVisibility = Visibility.Collapsed;
            manager.ShowDialog(vm);
            if (ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("NTP同期先URL設定処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            if (se != null)
            {
				LogUtil.Error("タイムアウト発生：", se);
                MsgUtil.ShowMessage("NTP同期先URL設定処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            // An InvalidOperationException from the set command is logged under a general error
            // heading but shown with the same network message as the other two.
            if (ioe != null)
            {
                LogUtil.Error("エラー発生：", ioe);
                MsgUtil.ShowMessage("NTP同期先URL設定処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            MsgUtil.ShowMessage("NTP同期先URL設定処理を実行しました。");
            LogUtil.Info(FormName, "設定ボタンクリック", "設定処理完了。");
        }

        /// <summary>
        /// 閉じるボタンクリック処理を行われた時の処理です。
        /// </summary>
        public void Close()
        {
            LogUtil.Info(FormName, "閉じるボタンクリック", "時刻同期・表示画面完了。");
            // TryClose leads to OnDeactivate with close set to true, which stops the polling
            // loops.
            TryClose();

        }
        #endregion

        #region Private Variables
        /// <summary>フォーム名</summary>
        private const string FormName = "時刻同期・表示画面";

        /// <summary>入力されたNTP値</summary>
        private string _ntpURL;

        /// <summary>入力された同期値</summary>
        private bool _ntpSync;

        /// <summary>入力された同期値</summary>
        private bool _pcSync;

        /// <summary>ウインドウのタイムゾーンの時間表示</summary>
        private string _windowsTime;

        /// <summary>映像取込装置の時刻表示</summary>
        private string _deviceTime;

        /// <summary>映像取込装置のＲＴＣ時刻表示</summary>
        private string _rtcDeviceTime;

        /// <summary>ModuleListViewModelクラスのインスタンス</summary>
        private ModuleListViewModel VMObj;

        /// <summary>
        /// The UI thread and the polling tasks share this flag; volatile makes each loop see the
        /// cleared value at its next check.
        /// </summary>
        private volatile bool isQueryTime = true;

        /// <summary>
        /// Assigned once in the constructor and used by FetchNtpURL and both button commands.
        /// </summary>
        private string targetModuleIP = string.Empty;

        #endregion

        #region Private Method
        /// <summary>
        /// ウインドウの時刻定期参照処理
        /// </summary>
        private void DispalyWindowsTimeLoop()
        {
            LogUtil.Info("Windows時刻定期確認処理開始。");
            // Task.Run returns at once, so the completion log below is written as soon as the loop
            // is started, not when it ends; the same holds for the other two loops.
            Task.Run(async () =>
            {
                // 別スレッドでタスク開始
                // 時刻情報を定期参照する
                while (isQueryTime)
                {
                    try
                    {
                        // InvariantCulture keeps slashes as the date separators whatever the PC's
                        // regional settings. The delay follows each update, giving roughly a
                        // one-second period.
                        WindowsTime = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                        await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {
                        LogUtil.Error("Windows時刻問合せ処理時にエラーが発生しました。", e);
                        break;
                    }
                }
            });
            LogUtil.Info("Windows時刻定期確認処理完了。");
        }

        /// <summary>
        /// 映像取込装置時刻定期参照処理
        /// </summary>
        private void DispalyTimeLoop(string ip_)
        {
            LogUtil.Info("時刻定期確認処理開始。");
            Task.Run(async () =>
                     {
                         // 別スレッドでタスク開始
                         // 時刻情報を定期参照する
                         while (isQueryTime)
                         {
                             try
                             {
                                 // Each poll waits for TimeQuery to return before the one-second
                                 // delay, so the refresh period is the query time plus one second.
                                 string time = TimeQuery.Exec(ip_);
                                 DeviceTime = time;
                                 await Task.Delay(1000);
                             }
                             catch (Exception e)
                             {
                                 // Any failure ends this loop for good. The display keeps this
                                 // error text and is not polled again by this instance.
                                 LogUtil.Error("時刻問合せ処理時にエラーが発生しました。", e);
                                 DeviceTime = "時刻情報取得時にエラーが発生しました";
                                 MsgUtil.ShowMessage("DBOX+Cameraの現在時刻確認処理中にエラーが発生しました。\n時刻の確認処理を中断します。");
                                 break;
                             }
                         }
                     });
            LogUtil.Info("時刻定期確認処理完了。");
        }

        /// <summary>
        /// 映像取込装置RTC時刻定期参照処理
        /// </summary>
        private void DispalyRTCTimeLoop(string ip_)
        {
            LogUtil.Info("RTC時刻定期確認処理開始。");
            Task.Run(async () =>
            {
                // 別スレッドでタスク開始
                // 時刻情報を定期参照する
                while (isQueryTime)
                {
                    try
                    {
                        // On failure this loop also stops, but unlike the device time,
                        // RTCDeviceTime keeps its last value or the initial placeholder.
                        string time = RTCTimeQuery.Exec(ip_);
                        RTCDeviceTime = time;
                        await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {
                        LogUtil.Error("RTC時刻問合せ処理時にエラーが発生しました。", e);
                        MsgUtil.ShowMessage("DBOX+Cameraの現在RTC時刻確認処理中にエラーが発生しました。RTC時刻の確認処理を中断します。");
                        break;
                    }
                }
            });
            LogUtil.Info("RTC時刻定期確認処理完了。");
        }

        /// <summary>
        /// NTP同期先URLを取得します
        /// </summary>
        /// <returns></returns>
        private string FetchNtpURL()
        {
            LogUtil.Debug("NTP同期先URL取得 開始");
            string ret = null;
            // 処理画面を表示する。
            var manager = new WindowManager();
            ProgressWindowViewModel vm = new ProgressWindowViewModel("NTP同期先URL取得中"
                                        , 100
                                        , progress =>
                                        {
                                            try
                                            {
                                                // Every exception is logged and swallowed, which
                                                // leaves ret null.
                                                ret = NTPSetupQuery.Exec(targetModuleIP);
                                            }
                                            catch (Exception e)
                                            {
                                                LogUtil.Error("NTP同期先URL取得中にエラーが発生しました。", e);
                                            }
                                        }
                                        );
            // ダイアログ画面表示
            vm.CancelVisibility = Visibility.Collapsed;
            vm.IsMarquee = true;
            manager.ShowDialog(vm);

            // A null result, whether from an exception or from NTPSetupQuery itself, shows an
            // error and returns an empty string, which the constructor stores as NtpURL.
            if(ret == null)
            {
                MsgUtil.ShowErrorMessage("NTP同期先URL取得中にエラーが発生しました。");
                return "";
            }
            LogUtil.Info(string.Format("NTP同期先URL:{0}", ret));

            return ret;
        }
        #endregion

    }
}
