/*
 * Drives the main device-list screen. Camera modules reported by a background detection event are
 * gathered into a list of connected entries, the selected entry's properties are shown, and
 * actions are offered against the selected module's IP address. Detection flows from EventControl
 * through WipModuleManager.UpdateList into UpdateConnectedModuleList, which rebuilds
 * ConnectedModuleList and restores the earlier selection by MAC address. Most device actions run
 * in the same order: require WipModuleManager.SelectedModule, refresh its state with
 * UpdateTargetModuleState, stop if the module reports a conflicting activity, then open a modal
 * dialog or run the work inside a modal progress window. WipModuleManager's list and selection are
 * static, and wService is created on the thread pool during OnInitialize, so wService can still be
 * null shortly after start-up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using DTPlusCamera.View;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Service;
using Microsoft.Win32;
using System.Windows.Threading;
using DTPlusCameraCommon.Event;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// Caliburn screen for the device list. Its public void methods are the screen's actions, and
    /// their log entries record them as button clicks. The device actions read the target from the
    /// static WipModuleManager.SelectedModule rather than from the SelectedModule property, so the
    /// two must be kept in step by the property setter.
    /// </summary>
    public class ModuleListViewModel
        : Caliburn.Micro.Screen,
          IModuleListView
    {
        /// <summary>
        /// Screen name passed as the first argument to LogUtil.Info, so log lines written by this
        /// screen carry the same prefix.
        /// </summary>
        private const string FormName = "機器一覧画面 ";
        /// <summary>
        /// Holds the download dialog's view model only while ShowDownloadView has it open; the
        /// finally block there resets it to null whether the dialog closed normally or threw.
        /// </summary>
        private WirelessDownloadViewModel _wirelessDLViewObj;
        /// <summary>
        /// Holds only the modules whose Connected flag was set at the last rebuild.
        /// UpdateConnectedModuleList clears and refills this same instance instead of assigning a
        /// new collection, so anything bound to it keeps seeing the changes.
        /// </summary>
        public ObservableCollection<ConnectedModuleListItem> ConnectedModuleList { get; set; }

        /// <summary>
        /// Always six label/value rows in a fixed order. The constructor and both branches of the
        /// SelectedModule setter add the same six labels, blank or filled, so row positions do not
        /// shift between states.
        /// </summary>
        public ObservableCollection<PropertyItem> DisplayPropertyList { get; set; }
        /// <summary>
        /// Assigned by a thread-pool task started in OnInitialize, so it stays null until that task
        /// finishes; Research checks for null before scanning.
        /// </summary>
        public WipService wService { get; private set; }
        public DelegateCommand CloseCommand { get; private set; }

        /// <summary>
        /// True while a child dialog or a progress-window job started by this class is running.
        /// Every place that sets it resets it in a finally block. It is an auto-property, so
        /// changes raise no property-change notification.
        /// </summary>
        public bool IsProcessing { get; private set; }
        /// <summary>
        /// Within this class it is only cleared, by SetStopRecordingFlgFalse, after each
        /// StopRecording outcome.
        /// </summary>
        public bool IsStopRecording { get; set; }

        /// <summary>
        /// One row of the connected list. Name is copied from the module's device name when the
        /// list is rebuilt, and WillpModule refers to the WipModuleManager entry itself, which is
        /// what the setter publishes as the global selection.
        /// </summary>
        public class ConnectedModuleListItem
        {
            public string Name { get; set; }
            public WipModule WillpModule;
        }
        
        /// <summary>
        /// Shown by the constructor and closed by OnInitialize after its five-second wait.
        /// </summary>
        private SplashWindowView SplashWV;

        /// <summary>
        /// True while a scan task is inside StartScanProcess. It is set under MsearchLock and reset
        /// in that task's finally block; Research also reads it without the lock to decide whether
        /// to clear the lists first.
        /// </summary>
        private bool MsearchProc = false;

        /// <summary>MsearchProc の確認と設定を排他するためのロック</summary>
        private readonly object MsearchLock = new object();

        /// <summary>
        /// Shows the splash, fills the property list with six blank rows so the property grid has
        /// rows before anything is selected, and wires the ctrl+X close command.
        /// </summary>
        public ModuleListViewModel()
        {
            LogUtil.Info(FormName, "コンストラクタ", "画面表示開始。");
            this.SplashWV = new SplashWindowView();
            this.SplashWV.Show();

            this.IsEnabled = true;   
            ConnectedModuleList = new ObservableCollection<ConnectedModuleListItem>();
            DisplayPropertyList = new ObservableCollection<PropertyItem>();
            DisplayPropertyList.Add(new PropertyItem("機器名", ""));
            DisplayPropertyList.Add(new PropertyItem("IPアドレス", ""));
            DisplayPropertyList.Add(new PropertyItem("MACアドレス", ""));
            DisplayPropertyList.Add(new PropertyItem("ステータス", ""));
            DisplayPropertyList.Add(new PropertyItem("ネットワーク接続", ""));
            DisplayPropertyList.Add(new PropertyItem("バージョン", ""));

            // WipModuleManager is static, so its selection outlives any instance of this screen.
            // Clearing it here makes every action that needs a module report that none is selected
            // until the user picks one.
            WipModuleManager.SelectedModule = null;

            CloseCommand = new DelegateCommand(CloseCommandBody);
            IsProcessing = false;
        }

        private ConnectedModuleListItem _selectedModule;
        /// <summary>
        /// Changing the selection notifies the view first and then rebuilds DisplayPropertyList
        /// from scratch. The values are read from the module at the moment of selection and are not
        /// refreshed on their own. UpdateConnectedModuleList re-assigns this property after each
        /// detection, which refreshes them.
        /// </summary>
        public ConnectedModuleListItem SelectedModule
        {
            get { return _selectedModule; }
            set
            {
                LogUtil.Debug("選択機器変更開始。");
                _selectedModule = value;
                this.NotifyOfPropertyChange("SelectedModule");
                DisplayPropertyList.Clear();
                // A non-null value enables the menu through EventControl and publishes the module
                // as WipModuleManager.SelectedModule, which every action method reads. A null
                // value only blanks the six rows: it neither resets
                // WipModuleManager.SelectedModule nor sends a menu event.
                if (_selectedModule != null)
                {
                    EventControl.NotifyEventRecieveMenuEnable(this, true); //メニュー有効イベント
                    WipModuleManager.SelectedModule = _selectedModule.WillpModule;

                    DisplayPropertyList.Add(new PropertyItem("機器名", _selectedModule.WillpModule.DeveiceName));
                    DisplayPropertyList.Add(new PropertyItem("IPアドレス", _selectedModule.WillpModule.IPAddress));
                    DisplayPropertyList.Add(new PropertyItem("MACアドレス", _selectedModule.WillpModule.MACAddress));
                    // Status and network state are strings computed by the module's own methods at
                    // this moment, not stored values.
                    DisplayPropertyList.Add(new PropertyItem("ステータス", _selectedModule.WillpModule.FetchWIPStatusToString()));
                    DisplayPropertyList.Add(new PropertyItem("ネットワーク接続", _selectedModule.WillpModule.GetNetworkStateString()));
                    DisplayPropertyList.Add(new PropertyItem("バージョン", _selectedModule.WillpModule.Version));
                }
                else
                {
                    //機器が1つもない場合のパターン
                    DisplayPropertyList.Add(new PropertyItem("機器名", ""));
                    DisplayPropertyList.Add(new PropertyItem("IPアドレス", ""));
                    DisplayPropertyList.Add(new PropertyItem("MACアドレス", ""));
                    DisplayPropertyList.Add(new PropertyItem("ステータス", ""));
                    DisplayPropertyList.Add(new PropertyItem("ネットワーク接続", ""));
                    DisplayPropertyList.Add(new PropertyItem("バージョン", ""));
                }
                LogUtil.Debug("選択機器変更終了。");
            }

        }

       
        private bool _isEnabled;
        /// <summary>
        /// Set to true in the constructor; nothing else in this class changes it. The setter always
        /// notifies the view, even when the value is unchanged.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                this.NotifyOfPropertyChange("IsEnabled");
            }
        }

        /// <summary>
        /// Set only in OnInitialize, and only when AppConfigDefines.IsHubMode is true; it is never
        /// reset.
        /// </summary>
        public bool IsDisplayHubMode { get; private set; }

        /// <summary>
        /// Runs once when the screen is initialised. It captures the UI dispatcher, attaches the
        /// detection and system-event handlers, keeps the splash up for five seconds, then starts
        /// creating WipService in the background. Until that service exists, scans cannot run.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Captured on the thread running OnInitialize, before the detection handler is
            // attached.
            EventControl.UIThreadDispatcher = System.Windows.Application.Current.Dispatcher;

            EventControl.OnSubThreaDetectWillp += OnSubThreaDetectWillp;

            //「スリープモードの解除」「ユーザーのログアウト」「PCのシャットダウン・再起動」のイベント登録
            SystemEvents.PowerModeChanged += SystemEventsPowerModeChanged;
            SystemEvents.SessionEnding += SystemEventsSessionEnding;

            //5秒遅延
            System.Threading.Thread.Sleep(5000);
            // The five-second sleep before this line blocks the thread running OnInitialize, so
            // the splash stays visible at least that long and the screen does not respond during
            // the wait.
            SplashWV.Close();
            // WipService is constructed off the calling thread, and wService stays null until that
            // finishes. Research skips scanning in that window. UpdateTargetModuleState's catch
            // counts the resulting exception as a failed attempt.
            Task.Run(() =>
            {
                this.wService = new WipService();               
            });

            //Hubモードの場合は画面右下に「Hub Mode」と表示する
            if (AppConfigDefines.IsHubMode)
            {
                IsDisplayHubMode = true;
                // 画面との結び付け後に設定されるため、表示に反映されるよう変更を通知する。
                this.NotifyOfPropertyChange("IsDisplayHubMode");
            }
        }

        /// <summary>
        /// Only a real close (close == true) stops the module service and detaches the handlers; a
        /// plain deactivation keeps everything running.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                //wifiモジュールのサービスを停止
                if (this.wService != null)
                {
                    this.wService.StopService();
                }
                //スリープモードの解除」「ユーザーのログアウト」「PCのシャットダウン・再起動」のイベント解除
                SystemEvents.PowerModeChanged -= SystemEventsPowerModeChanged;
                SystemEvents.SessionEnding -= SystemEventsSessionEnding;
                EventControl.OnSubThreaDetectWillp -= OnSubThreaDetectWillp;
            }
        }

        /// <summary>
        /// Handles each detection report. It logs every field of the reported module and merges it
        /// into the manager's list before rebuilding the visible list.
        /// </summary>
        private void OnSubThreaDetectWillp(object sender, DetectEventArgs e)
        {
            LogUtil.Debug("機器検出通知を受信。");
            LogUtil.Info($@"受信した機器:{e.module.DeveiceName},{e.module.MACAddress},{e.module.IPAddress},{e.module.Rssi},{e.module.Version},{e.module.CameraVersion},{e.module.Status},{e.module.NetworkStatus}");
            // The manager's list must be updated first, because UpdateConnectedModuleList builds
            // its rows only from WipModuleManager.ModuleList.
            WipModuleManager.UpdateList(e.module);
            this.UpdateConnectedModuleList();
        }

        /// <summary>
        /// Rebuilds the connected list from WipModuleManager.ModuleList and keeps the user's
        /// selection across the rebuild by matching MAC addresses, not object identity.
        /// </summary>
        private void UpdateConnectedModuleList()
        {
            LogUtil.Debug("接続済み機器一覧 更新開始。");
            string oldSelectedModuleAddress = null;
            if (this.SelectedModule != null && this.SelectedModule.WillpModule!=null)
            {
                oldSelectedModuleAddress = this.SelectedModule.WillpModule.MACAddress;
            }
            // The new rows are collected in a separate list first. The visible collection is then
            // cleared and refilled from a finished set, and the selection lookup runs over the new
            // items.
            List<ConnectedModuleListItem> tempList = new List<ConnectedModuleListItem>();
            foreach (WipModule module in WipModuleManager.ModuleList)
            {
                if (module.Connected)
                {
                    tempList.Add(new ConnectedModuleListItem { Name = module.DeveiceName, WillpModule = module });
                }
            }
            ConnectedModuleList.Clear();
            foreach (var item in tempList)
            {
                ConnectedModuleList.Add(item);
            }
            // The selection is restored only when there was one with a non-empty MAC. For example,
            // if AA was selected and the new list holds AA and BB, the new AA item is selected and
            // its property rows are re-read.
            if (!String.IsNullOrEmpty(oldSelectedModuleAddress))
            {
                // If the selected module is no longer connected, Find returns null and the setter
                // blanks the property rows.
                SelectedModule = tempList.Find(item => item.WillpModule.MACAddress == oldSelectedModuleAddress);
            }
            LogUtil.Debug("接続済み機器一覧 更新終了。");
        }
        /// <summary>
        /// Only Resume and Suspend are handled; other power modes fall through the switch without
        /// effect.
        /// </summary>
        private void SystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    LogUtil.Info($"PowerMode : スリープ解除");
                    break;
                case PowerModes.Suspend:
                    LogUtil.Info($"PowerMode : スリープモード");
                    // On suspend both the manager's list and the visible list are emptied, so
                    // modules only reappear when detection reports them again after resume.
                    WipModuleManager.ModuleList.Clear();
                    ConnectedModuleList.Clear();
                    break;
            }
        }

        /// <summary>
        /// Logs logoff and shutdown only. SessionEnding is not cancelled and no other reason is
        /// handled.
        /// </summary>
        private void SystemEventsSessionEnding(object sender, SessionEndingEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionEndReasons.Logoff:
                    LogUtil.Info($"セッションイベント：ログオフ");
                    break;
                case SessionEndReasons.SystemShutdown:
                    LogUtil.Info($"セッションイベント：シャットダウン");
                    break;
            }
        }

        /// <summary>
        /// Re-scans for devices. The lists are cleared and the menu disabled immediately, on the
        /// calling thread, only when no scan is running. The scan itself runs on the thread pool,
        /// so this method returns before any device is found.
        /// </summary>
        public void Research()
        {
            LogUtil.Info(FormName, "再検索ボタンクリック", "再検索処理実行。");
            if (MsearchProc == false)
            {
                WipModuleManager.ModuleList.Clear();
                WipModuleManager.SelectedModule = null;
                this.ConnectedModuleList.Clear();
                EventControl.NotifyEventRecieveMenuEnable(this, false);
            }
            // When wService is still null, the lists have already been cleared but no scan starts,
            // so the list stays empty until detection reports modules on its own.
            if (wService != null)
            {
                Task.Run(() =>
                {
                    // The flag is checked again inside the task because the scan itself runs on
                    // the thread pool; the check and the set are one step under the lock.
                    lock (MsearchLock)
                    {
                        if (MsearchProc == true)
                        {
                            LogUtil.Info("M-serch実行中のため処理を中断。");
                            return;
                        }
                        MsearchProc = true;
                    }
                    try
                    {
                        wService.StartScanProcess();
                    }
                    finally
                    {
                        // Reset in finally so that a StartScanProcess that throws does not leave
                        // the flag set and block every later scan.
                        MsearchProc = false;
                    }

                });
            }
            // Logged as complete as soon as the task is queued, not when the scan ends.
            LogUtil.Info(FormName, "再検索ボタンクリック", "再検索処理完了。");
        }

        /// <summary>
        /// Opens the recording download dialog for the selected module. It refuses, without a
        /// message from this method, while the module reports a firmware update, a file download,
        /// streaming or an SD card mount error.
        /// </summary>
        public void ShowDownloadView()
        {
            LogUtil.Info(FormName, "録画データダウンロードボタンクリック", "録画データダウンロード画面表示。");
            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            // Refreshes the module's state through a modal progress window, so the checks below
            // read current values. A refresh that fails all its retries still lets the checks run
            // on the old state.
            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsSDCardMountError())
            {
                return;
            }

            try
            {
                // Raised for the whole time the modal dialog is open; the finally block lowers it
                // even when the dialog throws.
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                this._wirelessDLViewObj = new WirelessDownloadViewModel(WipModuleManager.SelectedModule, this);
                wmanager.ShowDialog(_wirelessDLViewObj);
            }
            catch (Exception e)
            {
                LogUtil.Error("ダウンロード画面表示処理中にエラーが発生しました。", e);
                MsgUtil.ShowMessage("ダウンロード画面表示処理中にエラーが発生しました。");
            }
            finally
            {
                this._wirelessDLViewObj = null;
                this.IsProcessing = false;
            }
        }


        /// <summary>
        /// Formats the SD card of the selected module after a confirmation. The format runs inside
        /// a modal progress window, and its outcome is reported afterwards through a fixed priority
        /// of exception types.
        /// </summary>
        public void FormatSDCard()
        {
            LogUtil.Info(FormName, "SDカードフォーマットボタンクリック", "SDカードフォーマット処理開始。");
            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            // With YesNo buttons, Button2 is No, so pressing Enter on the prompt cancels the
            // format.
            if (MsgUtil.ShowVerifyMessage("SDカードフォーマットを実行します。よろしいですか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                LogUtil.Info("中断が選択されたため、処理を中断します。");
                return;
            }

            // The state refresh comes after the confirmation, so the module is queried only once
            // the user has agreed to the format.
            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsSDCardMountError())
            {
                return;
            }


            // These locals carry the outcome out of the progress-window delegate. They are read
            // only after ShowDialog returns, and at most one of them is set, because each attempt
            // reaches at most one catch.
            IOException ioException = null;
            SocketException socketException = null;
            DTPlusCameraCommonException rccException = null;

            var wmanager = new WindowManager();
            // The delegate handed to the progress window does the actual work; exceptions other
            // than the three caught types are not captured here.
            var progress = new ProgressWindowViewModel("SDカードフォーマット中", 100, (progressWindow) =>
            {
                try
                {
                    this.IsProcessing = true;
                    SDCardFormatter.Exec(WipModuleManager.SelectedModule.IPAddress);
                }
                catch (IOException e)
                {
                    ioException = e;
                }
                catch (SocketException e)
                {
                    socketException = e;
                }
                catch (DTPlusCameraCommonException e)
                {
                    rccException = e;
                }
                finally
                {
                    this.IsProcessing = false;
                }
                });

            // Marquee mode and a hidden cancel button mean the window shows no measured progress
            // and the user cannot stop the format.
            progress.Text = "しばらくお待ちください…";
            progress.IsMarquee = true;
            progress.CancelVisibility = Visibility.Collapsed;

            wmanager.ShowDialog(progress);

            // Outcomes are checked in the order IO error, socket error, application error; only
            // when none is set is the format reported as done.
            if (ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("SDカードのフォーマット実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }
            else if (socketException != null)
            {
                LogUtil.Error("タイムアウト発生：", socketException);
                MsgUtil.ShowMessage("SDカードのフォーマット実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            else if (rccException != null)
            {
                string loMsg = "";
                string userMsg = "";
                // Two application error codes get specific messages: a missing SD card and a
                // receive error. Any other code gets a generic message telling the user to check
                // the device.
                if (rccException.id == DTPlusCameraCommonException.ExceptionCode.CAMERA_MODULE_SD_CARD_ERROR)
                {
                    loMsg = "フォーマットに失敗しました。\nSDカードが挿入されているか確認してください。";
                    userMsg = "フォーマットに失敗しました。\nSDカードが挿入されているか確認してください。";
                }
                else if (rccException.id == DTPlusCameraCommonException.ExceptionCode.CAMERA_MODULE_RECEIVE_ERROR)
                {
                    loMsg = "エラーが発生しました。SDカードのフォーマットを実施できませんでした。";
                    userMsg = "エラーが発生しました。SDカードのフォーマットを実施できませんでした。";
                }
                else
                {
                    loMsg = "不明なエラーが発生しました。";
                    userMsg = "不明なエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                }
                LogUtil.Error(loMsg, rccException);
                MsgUtil.ShowMessage(userMsg);
                return;

            }
            else
            {
                MsgUtil.ShowMessage("SDカードのフォーマットが完了しました。");
            }
            LogUtil.Info(FormName, "SDカードフォーマットボタンクリック", "SDカードフォーマット処理完了。");
        }

        /// <summary>
        /// Opens the save dialog without needing a selected module and without a state refresh.
        /// </summary>
        public void ShowSaveView()
        {
            LogUtil.Info(FormName, "録画データ保存ボタンクリック", "録画データ保存画面表示。");
            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                wmanager.ShowDialog(new SaveRecordDataViewModel());
            }
            finally
            {
                this.IsProcessing = false;
            }
        }


        /// <summary>
        /// Opens the clock dialog for the selected module's IP. Unlike the download and format
        /// actions, an SD card mount error does not block it.
        /// </summary>
        public void ShowDeviceTime()
        {
            LogUtil.Info(FormName, "時刻同期ボタンクリック", "時刻同期画面表示。");

            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }


            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                wmanager.ShowDialog(new TimeConfigViewModel(WipModuleManager.SelectedModule.IPAddress, this));
            }
            finally
            {
                this.IsProcessing = false;
            }
        }

        /// <summary>
        /// The IP settings dialog receives this screen rather than an address, so it reads its
        /// target from elsewhere.
        /// </summary>
        public void ShowIPSettingsView()
        {
            LogUtil.Info(FormName, "IP設定ボタンクリック", "IP設定画面表示。");

            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }


            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                wmanager.ShowDialog(new IPSettingsViewModel(this));


            }
            finally
            {
                this.IsProcessing = false;
            }
        }

        /// <summary>
        /// Fetches the device log inside a modal progress window and shows it in its own dialog.
        /// Application errors are not caught here, only IO and socket errors.
        /// </summary>
        public void ShowDeviceLog()
        {
            LogUtil.Info(FormName, "ログ表示ボタンクリック", "ログ表示処理開始。");

            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }

            IOException ioException = null;
            SocketException socketException = null;

            // Starts empty, so a fetch that returns nothing, or null, ends in the generic error
            // message rather than an empty log window.
            string logResponse = "";

            var wmanager = new WindowManager();
            var progress = new ProgressWindowViewModel("ログ取得中", 100, (progressWindow) =>
            {
                try
                {
                    this.IsProcessing = true;
                    logResponse = LogMessageGetter.Exec(WipModuleManager.SelectedModule.IPAddress);
                }
                catch (IOException e)
                {
                    ioException = e;
                }
                catch (SocketException e)
                {
                    socketException = e;
                }
                finally
                {
                    this.IsProcessing = false;
                }
                });

            progress.Text = "しばらくお待ちください…";
            progress.IsMarquee = true;
            progress.CancelVisibility = Visibility.Collapsed;

            wmanager.ShowDialog(progress);

            if (ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("ログ取得中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }
            else if (socketException != null)
            {
                LogUtil.Error("タイムアウト発生：", socketException);
                MsgUtil.ShowMessage("ログ取得中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            else if (!string.IsNullOrEmpty(logResponse))
            {
                var winM = new WindowManager();
                var winVm = new LogWindowViewModel(logResponse);
                winM.ShowDialog(winVm);
                LogUtil.Info(FormName, "ログ表示ボタンクリック", "ログ表示処理完了。");
            }
            else
            {
                MsgUtil.ShowMessage("ログ取得処理中にエラーが発生しました。");
                return;

            }

        }

        /// <summary>
        /// Opens the wireless settings dialog after the usual selection, refresh and activity
        /// checks.
        /// </summary>
        public void ShowWifiSettingsView()
        {
            LogUtil.Info(FormName, "無線LAN設定ボタンクリック", "wifi設定画面表示。");

            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }

            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                wmanager.ShowDialog(new WirelessSettingsViewModel(this));
            }
            finally
            {
                this.IsProcessing = false;
            }
        }

        /// <summary>
        /// Opens the device name dialog after the usual selection, refresh and activity checks.
        /// </summary>
        public void ShowDeviceNameSettingsView()
        {
            LogUtil.Info(FormName, "機器名変更ボタンクリック", "機器名変更画面表示。");

            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }

            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                wmanager.ShowDialog(new DeviceNameSettingsViewModel(this));
            }
            finally
            {
                this.IsProcessing = false;
            }
        }

        /// <summary>
        /// Opens the camera settings dialog for the selected module's IP after the usual checks.
        /// </summary>
        public void ShowFrameRateSettingsView()
        {
            LogUtil.Info(FormName, "カメラ設定ボタンクリック", "カメラ設定画面表示。");

            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }


            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                wmanager.ShowDialog(new FrameRateSettingsViewModel(WipModuleManager.SelectedModule.IPAddress, this));
            }
            finally
            {
                this.IsProcessing = false;
            }
        }

        /// <summary>
        /// Opens the colour adjustment dialog. Only a firmware update or file download blocks it;
        /// streaming and SD card errors do not.
        /// </summary>
        public void ShowCameraColorSettingsView()
        {
            LogUtil.Info(FormName, "色調整ボタンクリック", "色調整画面表示。");

            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }

            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                wmanager.ShowDialog(new CameraColorSettingsViewModel(WipModuleManager.SelectedModule.IPAddress));
            }
            finally
            {
                this.IsProcessing = false;
            }
        }

        /// <summary>
        /// Factory-resets the selected module after a confirmation whose default button is No. The
        /// same refresh, checks and progress-window pattern as the SD card format is used.
        /// </summary>
        public void FactoryResetDevice()
        {
            LogUtil.Info(FormName, "ファクトリーリセットボタンクリック", "ファクトリーリセット処理実行。");
            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            if (MsgUtil.ShowVerifyMessage("ファクトリーリセットを実行します。よろしいですか？", "確認", MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                LogUtil.Info("中断が選択されたため、処理を中断します。");               
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }


            IOException ioException = null;
            SocketException socketException = null;
            DTPlusCameraCommonException rccException = null;

            var wmanager = new WindowManager();
            var progress = new ProgressWindowViewModel("ファクトリーリセット中", 100, (progressWindow) =>
            {
                try
                {
                    this.IsProcessing = true;
                    FactoryResetExecuter.Exec(WipModuleManager.SelectedModule.IPAddress);
                }
                catch (IOException e)
                {
                    ioException = e;
                }
                catch (SocketException e)
                {
                    socketException = e;
                }
                catch (DTPlusCameraCommonException e)
                {
                    rccException = e;
                }
                finally
                {
                    this.IsProcessing = false;
                }
            });

            progress.Text = "しばらくお待ちください…";
            progress.IsMarquee = true;
            progress.CancelVisibility = Visibility.Collapsed;

            wmanager.ShowDialog(progress);

            if (ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("ファクトリーリセット実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }
            else if (socketException != null)
            {
                LogUtil.Error("タイムアウト発生：", socketException);
                MsgUtil.ShowMessage("ファクトリーリセット実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            else if (rccException != null)
            {
                string loMsg = "不明なエラーが発生しました。";
                string userMsg = "不明なエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                LogUtil.Error(loMsg, rccException);
                MsgUtil.ShowMessage(userMsg);
                return;
            }
            else
            {
                MsgUtil.ShowMessage("ファクトリーリセットが完了しました。");

            }
            LogUtil.Info(FormName, "ファクトリーリセットボタンクリック", "ファクトリーリセット処理完了。");

        }

        /// <summary>
        /// Updates the selected module's firmware. The steps are: pick a file, check its name,
        /// confirm, refresh state, check activity, then upload inside a progress window with
        /// per-code error messages. Each step can end the method early.
        /// </summary>
        public void UpdateFirmware()
        {
            LogUtil.Info(FormName, "ファームウェアアップデートボタンクリック", "ファームウェアアップデート処理実行。");
            if (WipModuleManager.SelectedModule == null)
            {
                MsgUtil.ShowMessage("機器が選択されていません。");
                return;
            }

            // DTPLUSのファイル選択
            var openFile = this.SelectFirmware();
            // SelectFirmware starts FileName as string.Empty and returns the dialog even when it
            // was cancelled, so an empty name here means nothing was chosen.
            if (openFile.FileName == "")
            {
                LogUtil.Info("ファイル未選択のため、処理を中断します。");
                return;
            }

            // Only the file name is checked, not its path or contents.
            if (!IsValidFirmwareFile(Path.GetFileName(openFile.FileName)))
            {
                MsgUtil.ShowErrorMessage("選択されたファイルが正しくありません。\nファームウェアアップデートを中断します。");
                LogUtil.Info($"選択されたファイルが不正:{openFile.FileName}");
                return;
            }

            // SafeFileName shows the name without its directory in the confirmation text.
            if (MsgUtil.ShowVerifyMessage("ファームウェアアップデートを実行します。よろしいですか？\n選択ファイル名：" + openFile.SafeFileName, "確認", MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                LogUtil.Info("中断が選択されたため、処理を中断します。");
                return;
            }

            this.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);
            if (WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsFileDownloadRunning())
            {
                return;
            }
            if (WipModuleManager.SelectedModule.IsStreaming())
            {
                return;
            }



            IOException ioException = null;
            SocketException socketException = null;
            DTPlusCameraCommonException rccException = null;

            var wmanager = new WindowManager();
            var progress = new ProgressWindowViewModel("ファームウェアアップデート中", 100, (progressWindow) =>
            {
                try
                {
                    this.IsProcessing = true;
                    // The progress window's ReportProgress is passed in so the upload can report
                    // progress through it while it runs.
                    UpgradeExecuter.Exec(WipModuleManager.SelectedModule.IPAddress, openFile.FileName, progressWindow.ReportProgress);
                }
                catch (IOException e)
                {
                    ioException = e;
                }
                catch (SocketException e)
                {
                    socketException = e;
                }
                catch (DTPlusCameraCommonException e)
                {
                    rccException = e;
                }
                finally
                {
                    this.IsProcessing = false;
                }
            });

            progress.Text = "しばらくお待ちください…";
            progress.IsMarquee = true;
            progress.CancelVisibility = Visibility.Collapsed;

            wmanager.ShowDialog(progress);

            if (ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("ファームウェアアップデート実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;

            }
            else if (socketException != null)
            {
                LogUtil.Error("タイムアウト発生：", socketException);
                MsgUtil.ShowMessage("ファームウェアアップデート実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                return;
            }
            else if (rccException != null)
            {
                string loMsg = "";
                string userMsg = "";
                // Three codes map to the start, file-send and reboot phases of the upgrade; any
                // other code gets the generic message.
                if(rccException.id == DTPlusCameraCommonException.ExceptionCode.FIRMWARE_UPDATE_START_RESPONSE_ERROR)
                {
                    loMsg = "ファームウェアアップグレード開始処理中にエラーが発生しました。";
                    userMsg = "ファームウェアアップグレード開始処理中にエラーが発生しました。";
                }
                else if(rccException.id == DTPlusCameraCommonException.ExceptionCode.FIRMWARE_UPDATE_SEND_FILE_RESPONSE_ERROR)
                {
                    loMsg = "ファームウェアアップグレードのファイル送信中にエラーが発生しました。";
                    userMsg = "ファームウェアアップグレードのファイル送信中にエラーが発生しました。";
                }
                else if(rccException.id == DTPlusCameraCommonException.ExceptionCode.FIRMWARE_UPDATE_COMMAND_REBOOT_ERROR)
                {
                    loMsg = "ファームウェアアップグレードの再起動中にエラーが発生しました。";
                    userMsg = "ファームウェアアップグレードの再起動中にエラーが発生しました。";
                }
                else
                {
                    loMsg = "不明なエラーが発生しました。";
                    userMsg = "不明なエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
                }
                LogUtil.Error(loMsg, rccException);
                MsgUtil.ShowMessage(userMsg);
                return;
            }
            else
            {
                MsgUtil.ShowMessage("ファームウェアアップデートが完了しました。");
            }
            LogUtil.Info(FormName, "ファームウェアアップデートボタンクリック", "ファームウェアアップデート処理完了。");

        }

        /// <summary>
        /// Shows a file-open dialog starting in the remembered directory and returns the dialog
        /// itself. Callers must read FileName, which is empty when the user cancels.
        /// </summary>
        public Microsoft.Win32.OpenFileDialog SelectFirmware()
        {
            LogUtil.Info(FormName, "DBOX+Cameraファームウェア選択ボタンクリック", "選択処理実行。");

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.FileName = string.Empty;
            openFileDialog.InitialDirectory = AppConfigDefines.SelectDir;
            openFileDialog.FilterIndex = 2;
            openFileDialog.Title = "アップデートするファームウェアを選択してください";
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == true)
            {
                LogUtil.Debug($"選択されたファイル:{openFileDialog.FileName}");
                // Only a confirmed choice updates the remembered directory, so the next dialog
                // opens where the last firmware file was picked.
                AppConfigDefines.SelectDir = Path.GetDirectoryName(openFileDialog.FileName);
            }
            LogUtil.Info(FormName, "DBOX+Cameraファームウェア選択ボタンクリック", "選択処理完了。");
            return openFileDialog;
        }

        /// <summary>
        /// Accepts only names shaped like the pattern below whose six-digit field, split into
        /// pairs, parses as a date. Example: DBOX+Camera_Ver001_123456.bin has 29 characters and
        /// passes the pattern, but its field becomes 12/34/56, which no day, month and year order
        /// can read, so it is rejected.
        /// </summary>
        private bool IsValidFirmwareFile(string fileName_)
        {
            // The length check comes first, so the Substring calls below cannot run past the end
            // of a shorter name.
            if (fileName_.Length != 29)
            {
                LogUtil.Info($"選択されたファームウェアのファイル名の長さが不正です。: {fileName_} - {fileName_.Length}");
                return false;
            }



            // With the length fixed at 29, Length - 10 is index 19, so these six characters are
            // the digits between the second underscore and the extension.
            string dateStr = fileName_.Substring(fileName_.Length - 10, 6);
            // The six digits are split into three pairs joined by slashes. DateTime.TryParse then
            // reads them using the current culture's order, so the same file name can pass on one
            // machine's settings and fail on another's.
            dateStr = $"{dateStr.Substring(0, 2)}/{dateStr.Substring(2, 2)}/{dateStr.Substring(4, 2)}";

            if (!Regex.IsMatch(fileName_, @"^DBOX\+Camera_Ver\d{3}_\d{6}.bin$"))
            {
                return false;
            }

            if (!DateTime.TryParse(dateStr, out _))
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Opens the compiled help file from the Help folder under the application's base
        /// directory. A missing file is logged and shown as a failure instead of calling the help
        /// viewer.
        /// </summary>
        public void ShowHelpFile()
        {
            LogUtil.Info(FormName, "ヘルプの表示ボタンクリック", "ヘルプファイルの表示。");
            string helpDir = AppDomain.CurrentDomain.BaseDirectory;
            string fullPath = Path.Combine(helpDir, "Help", @"DTPlus-Camera-Help.chm");
            LogUtil.Info("ヘルプファイル：" + fullPath);

            if (!File.Exists(fullPath))
            {
                LogUtil.Error("ヘルプファイルが保存されていません。");
                MsgUtil.ShowMessage("ヘルプ画面の表示に失敗しました。");
                return;
            }

            Process currentProcess = Process.GetCurrentProcess();
            // Refresh discards the cached process information, so MainWindowHandle is read fresh
            // rather than from an earlier snapshot.
            currentProcess.Refresh();
            LogUtil.Debug("MainWindowHandle : " + currentProcess.MainWindowHandle.ToString());
            Help.ShowHelp(System.Windows.Forms.Control.FromHandle(currentProcess.MainWindowHandle), fullPath);
        }

        public void ShowVersion()
        {
            LogUtil.Info(FormName, "バージョンボタンクリック", "バージョンの表示。");
            var wmanager = new WindowManager();
            wmanager.ShowDialog(new VersionWindowViewModel());
        }

        /// <summary>
        /// TryClose asks Caliburn to close this screen; when that succeeds, OnDeactivate runs with
        /// close set to true and stops the service.
        /// </summary>
        public void Close()
        {
            LogUtil.Info(FormName, "閉じるボタンクリック", "メイン画面終了。");
            this.TryClose();
        }

        public void ShowLicenseInfo()
        {
            LogUtil.Info(FormName, "ライセンスボタンクリック", "バージョンの表示。");
            var wmanager = new WindowManager();
            wmanager.ShowDialog(new LicenseWindowViewModel());
        }

        //ctrl+Xでアプリを終了するコマンド　(MainWindow.xamlで紐付け)
        private void CloseCommandBody(object obj_)
        {
            LogUtil.Info("ctrl+X 実行");
            this.Close();
        }


        /// <summary>
        /// Opens the start-time dialog and returns what it selected. The return happens inside try,
        /// so IsProcessing is still reset by finally after the dialog closes.
        /// </summary>
        public SpecifiedTimePlayTargetInfo ShowStartTimeSpecificationView()
        {
            LogUtil.Info(FormName, "時刻指定再生ボタンクリック", "時刻指定再生画面表示。");

            try
            {
                this.IsProcessing = true;
                var wmanager = new WindowManager();
                var startTimeSettingsViewModel = new StartTimeSettingsViewModel(this);
                wmanager.ShowDialog(startTimeSettingsViewModel);

                return startTimeSettingsViewModel.GetStartPlayFileInfo();
            }
            finally
            {
                this.IsProcessing = false;
            }
        }

        /// <summary>
        /// Selects the first connected module through the SelectedModule setter, which also enables
        /// the menu and publishes the global selection. Returns false when the list is empty.
        /// </summary>
        public bool SelectFirstIndexModule()
        {
            if (ConnectedModuleList != null && ConnectedModuleList.Count != 0)
            {
                SelectedModule = ConnectedModuleList[0];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the service for a fresh status of the module at ip_ inside a modal progress window,
        /// trying at most three times. No failure is reported to the caller: after three failures
        /// the method returns as usual and the caller's checks run on whatever state is already
        /// held.
        /// </summary>
        public void UpdateTargetModuleState(string ip_)
        {
            Exception ex = null;
            int index = 0;

            var wmanager = new WindowManager();
            var progress = new ProgressWindowViewModel("機器ステータス更新中", 100, (progressWindow) =>
            {
                // リトライを入れる
                do
                {
                    // Cleared at the start of each attempt, so after a success it holds no
                    // leftover error from a previous try.
                    ex = null;
                    try
                    {
                        wService.ScanUni(ip_);
                    }
                    catch (Exception e)
                    {
                        ex = e;
                        // index is raised before logging, so the log lines number the failed
                        // attempts 1, 2 and 3.
                        LogUtil.Error($"ステータス更新中にエラーが発生しました。 : {++index}", ex);
                        // continue jumps to the while test. Example: failures at attempts one and
                        // two, then a success, leave index at 2 and leave through the break
                        // without the limit log.
                        continue;
                    }

                    break;
                } while (3 > index);

                // Reached with index 3 only after three straight failures, since any success
                // breaks out with index below 3.
                if (3 <= index)
                {
                    LogUtil.Info("ステータス更新処理が上限値を超えました。: " + index);
                }
            });

            progress.Text = "しばらくお待ちください…";
            progress.IsMarquee = true;
            progress.CancelVisibility = Visibility.Collapsed;

            wmanager.ShowDialog(progress);

        }

        /// <summary>
        /// Sends a stop-recording request to the selected module inside a modal progress window.
        /// Every outcome ends with IsStopRecording cleared, either directly on failure or through
        /// the info window's callback on success.
        /// </summary>
        public void StopRecording()
        {
            LogUtil.Info(FormName, "割込み保存ボタンクリック", "割込み保存実行。");



            IOException ioException = null;
            SocketException socketException = null;
            DTPlusCameraCommonException rccException = null;

            var wmanager = new WindowManager();
            var progress = new ProgressWindowViewModel("割込み保存処理中", 100, (progressWindow) =>
            {
                try
                {
                    this.IsProcessing = true;
                    // The IP is read from WipModuleManager.SelectedModule when the delegate runs;
                    // there is no selection check or state refresh before it.
                    StopRecordingExecutor.Exec(WipModuleManager.SelectedModule.IPAddress);
                }
                catch (IOException e)
                {
                    ioException = e;
                }
                catch (SocketException e)
                {
                    socketException = e;
                }
                catch (DTPlusCameraCommonException e)
                {
                    rccException = e;
                }
                finally
                {
                    this.IsProcessing = false;
                }
            });

            progress.Text = "しばらくお待ちください…";
            progress.IsMarquee = true;
            progress.CancelVisibility = Visibility.Collapsed;

            wmanager.ShowDialog(progress);

            if (ioException != null)
            {
                LogUtil.Error("タイムアウト発生：", ioException);
                MsgUtil.ShowMessage("割込み保存処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                this.SetStopRecordingFlgFalse();
            }
            else if (socketException != null)
            {
                LogUtil.Error("タイムアウト発生：", socketException);
                MsgUtil.ShowMessage("割込み保存処理中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
                this.SetStopRecordingFlgFalse();
            }
            else if (rccException != null)
            {
                string loMsg = "";
                string userMsg = "";
                // Only an error-response code gets the SD card hint; every other application code
                // gets the generic troubleshooting message.
                if (rccException.id == DTPlusCameraCommonException.ExceptionCode.STOP_RECORDING_ERROR_RESPONSE)
                {
                    loMsg = "割込み保存に失敗しました。";
                    userMsg = "割込み保存に失敗しました。SD カードの状態を確認してください。";
                }
                else
                {
                    loMsg = "不明なエラーが発生しました。";
                    userMsg = "不明なエラーが発生しました。ヘルプのトラブルシューティングを確認してください。";
                }
                LogUtil.Error(loMsg, rccException);
                MsgUtil.ShowMessage(userMsg);
                this.SetStopRecordingFlgFalse();
            }
            else
            {
                LogUtil.Info(FormName, "割込み保存ボタンクリック", "割込み保存処理完了。");
                // 停止処理後にアラートを出す　割込み保存完了をアラートで通知する
                var infoWmanager = new WindowManager();
                // On success the flag is not cleared here; the reset is given to the info window
                // as its callback.
                InfoMessageWindowViewModel infoMessageWindowViewModel =
                    new InfoMessageWindowViewModel("情報", "割込み保存が完了しました。",
                    () => { this.SetStopRecordingFlgFalse(); });
                infoWmanager.ShowDialog(infoMessageWindowViewModel);
            }

        }

        /// <summary>
        /// Clears IsStopRecording; StopRecording calls it on each failure path and hands it to the
        /// info window on success.
        /// </summary>
        public void SetStopRecordingFlgFalse()
        {
            this.IsStopRecording = false;
        }
    }


}
