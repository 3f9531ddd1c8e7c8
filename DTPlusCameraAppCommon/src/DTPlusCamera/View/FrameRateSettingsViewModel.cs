/*
 * Shows the recording time and frame rate read from the device at the given IP as two pick lists
 * that limit each other. A recording time of 60 removes 15 from the frame rate list, and a frame
 * rate of 15 removes 60 from the recording time list. Setting either property rebuilds the other
 * list, and the shared isChanged flag stops that rebuild from recursing back through the property
 * it resets. SetFrameRateSettings checks the selection and the module's busy states, writes
 * recording time and then frame rate inside a progress window, and sets the static settingsDone
 * flag only when both writes succeed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Sockets;

using Caliburn.Micro;

using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCamera.View
{
	/// <summary>
	/// カメラ設定情報ViewModel
	/// </summary>
	public class FrameRateSettingsViewModel : Screen, IFrameRateSettingsViewModel
	{
		/// <summary>
		/// 画面名称
		/// </summary>
		private const string FormName = "カメラ設定画面";

		/// <summary>
		/// 設定完了（true：完了、false：未完了）
		/// </summary>
		public static bool settingsDone { get; private set; }

		/// <summary>
		/// リストが更新中か(true：更新中、false：未更新)
		/// </summary>
		private bool isChanged;

		/// <summary>
		/// 録画時間リスト更新用ロック
		/// </summary>
		private static object rtLock = new object();

		/// <summary>
		/// フレームレートリスト更新用ロック
		/// </summary>
		private static object frLock = new object();

		/// <summary>
		/// 録画時間値Itemリスト
		/// </summary>
		private ObservableCollection<string> _recordingTimeList;

		public ObservableCollection<string> RecordingTimeList
		{
			get { return _recordingTimeList; }
			set
			{ 
				_recordingTimeList = value;
				NotifyOfPropertyChange(() => RecordingTimeList);
			}
		}

		/// <summary>
		/// フレームレート値Itemリスト
		/// </summary>
		private ObservableCollection<string> _frameRateList;

		public ObservableCollection<string> FrameRateList
		{
			get { return _frameRateList; }
			set
			{ 
				_frameRateList = value;
				NotifyOfPropertyChange(() => FrameRateList);
			}
		}

		/// <summary>
		/// 録画時間
		/// </summary>
		private string _recordingTime;

		public string RecordingTime
		{
			get { return _recordingTime; }
			set
			{ 
				_recordingTime = value;
				NotifyOfPropertyChange(() => RecordingTime);
				// Runs on every assignment, including the "" that a rebuild writes when it clears
				// the selection.
				UpdateFrameRateList();
			}
		}

		/// <summary>
		/// フレームレート
		/// </summary>
		private string _frameRate;

		public string FrameRate
		{
			get { return _frameRate; }
			set
			{ 
				_frameRate = value;
				NotifyOfPropertyChange(() => FrameRate);
				UpdateRecordingTimeList();
			}
		}

		/// <summary>
		/// 呼び出しもとのVM参照
		/// </summary>
		private DTPlusCameraAppCommon.View.ModuleListViewModel VMObj;

		/// <summary>
		///カメラ設定情報ViewModel
		/// </summary>
		public FrameRateSettingsViewModel(string ip_, DTPlusCameraAppCommon.View.ModuleListViewModel obj_)
		{
			// The lists get their full defaults first, so they have entries even if both reads
			// fail. Example: recording time "60" is loaded while FrameRate is still null, so the
			// frame rate list becomes {5,10} and FrameRate becomes "". Loading frame rate "10"
			// then rebuilds the recording time list to {15,30,60} and keeps "60".
			LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

			//録画時間リスト初期化
			RecordingTimeList = new ObservableCollection<string>
				{
					"15",
					"30",
					"60"
				}
			;

			//フレームレートリスト初期化
			FrameRateList = new ObservableCollection<string>
				{
					"5",
					"10",
					"15"
				}
			;

			//録画時間の取得
			DisplayRecordingTime(ip_);
			//フレームレートの取得
			DisplayFrameRate(ip_);

			//設定完了フラグを初期化
			settingsDone = false;

			//呼び出しもとのVM参照をコピー
			VMObj = obj_;
		}

		/// <summary>
		/// 録画時間情報表示処理
		/// </summary>
		public void DisplayRecordingTime(string ip_)
		{
			LogUtil.Info("録画時間設定値取得・表示処理開始。");

			string res = null;

			var wm = new WindowManager();
			var wvm = new DTPlusCameraAppCommon.View.ProgressWindowViewModel("録画時間情報取得中", 100, (progress) =>
				{
					try
					{
						res = RecordingTimeQuery.Exec(ip_);
					}
					catch(Exception e)
					{
						LogUtil.Error("録画時間情報取得中にエラーが発生しました。", e);
					}
				}
			);
			wvm.CancelVisibility = System.Windows.Visibility.Collapsed;
			wvm.IsMarquee = true;
			wm.ShowDialog(wvm);

			// A failed query is only logged inside the window and leaves res null. RecordingTime
			// then keeps its value, and no list is rebuilt.
			if(res == null)
			{
				MsgUtil.ShowErrorMessage("録画時間情報取得中にエラーが発生しました。");
				return;
			}

			RecordingTime = res;

			LogUtil.Info("録画時間設定値取得・表示処理完了。");
		}

		/// <summary>
		/// フレームレート情報表示処理
		/// </summary>
		public void DisplayFrameRate(string ip_)
		{
			LogUtil.Info("フレームレート設定値取得・表示処理開始。");

			string res = null;

			var wm = new WindowManager();
			var wvm = new DTPlusCameraAppCommon.View.ProgressWindowViewModel("フレームレート情報取得中", 100, (progress) =>
				{
					try
					{
						res = FrameRateQuery.Exec(ip_);
					}
					catch(Exception e)
					{
						LogUtil.Error("フレームレート情報取得中にエラーが発生しました。", e);
					}
				}
			);
			wvm.CancelVisibility = System.Windows.Visibility.Collapsed;
			wvm.IsMarquee = true;
			wm.ShowDialog(wvm);

			if(res == null)
			{
				MsgUtil.ShowErrorMessage("フレームレート情報取得中にエラーが発生しました。");
				return;
			}

			FrameRate = res;

			LogUtil.Info("フレームレート設定値取得・表示処理完了。");
		}

		/// <summary>
		/// フレームレートリスト再構築
		/// 【録画時間が60のときは15fpsを除外】							
		/// </summary>
		private void UpdateFrameRateList()
		{
			LogUtil.Debug("フレームレートのリスト再構築処理開始。");

			// Re-entry guard: the FrameRate assignment below calls UpdateRecordingTimeList, which
			// would otherwise set RecordingTime and call back here. Both rebuild methods share
			// this one instance field.
			if(isChanged)
			{
				return;
			}

			isChanged = true;
			
			lock(frLock)
			{
				string temp_fps = "";
				if(FrameRate != null)
				{
					temp_fps = FrameRate;
				}	

				FrameRateList = null;

				FrameRateList = new ObservableCollection<string>();
				FrameRateList.Add("5");
				FrameRateList.Add("10");

				if(RecordingTime.ToString() != "60")
				{
					FrameRateList.Add("15");
				}

				// Example: with RecordingTime "60" and FrameRate "15", the list is {5,10} and
				// FrameRate is cleared to "". With RecordingTime "30", the list is {5,10,15} and
				// "15" is kept.
				if(RecordingTime.ToString() == "60" && temp_fps.ToString() == "15")
				{
					FrameRate = "";
				}
				else
				{
					FrameRate = temp_fps;
				}

			}

			isChanged = false;

			LogUtil.Debug("フレームレートのリスト再構築処理完了。");
		}

		/// <summary>
		/// 録画時間リスト再構築
		/// 【フレームレートが15のときは60を除外】							
		/// </summary>
		private void UpdateRecordingTimeList()
		{
			LogUtil.Debug("録画時間のリスト再構築処理開始。");
			
			if(isChanged)
			{
				return;
			}
			
			isChanged = true;

			lock(rtLock)
			{
				string temp_time = "";
				if(RecordingTime != null)
				{
					temp_time = RecordingTime;
				}

				RecordingTimeList = null;

				RecordingTimeList = new ObservableCollection<string>();
				RecordingTimeList.Add("15");
				RecordingTimeList.Add("30");

				if(FrameRate.ToString() != "15")
				{
					RecordingTimeList.Add("60");
				}

				// The mirror case: with FrameRate "15" and RecordingTime "60", the list is {15,30}
				// and RecordingTime is cleared to "".
				if(FrameRate.ToString() == "15" && temp_time.ToString() == "60")
				{
					RecordingTime = "";
				}
				else
				{
					RecordingTime = temp_time;
				}
			}

			isChanged = false;
			
			LogUtil.Debug("録画時間のリスト再構築処理完了。");
		}

		/// <summary>
		/// 新規に設定する処理(値設定時)
		/// </summary>
		public void SetFrameRateSettings()
		{
			// Rejects both a value that was never read (null) and a selection that a list rebuild
			// cleared to "".
			if(string.IsNullOrEmpty(FrameRate) || string.IsNullOrEmpty(RecordingTime))
			{
				MsgUtil.ShowMessage("値が設定されていません。");
				return;
			}

			//選択モジュールの最新化
			VMObj.UpdateTargetModuleState(WipModuleManager.SelectedModule.IPAddress);

			//選択モジュールが選択可能か確認する
			if(WipModuleManager.SelectedModule.IsFirmwareUpdateRunning())
			{
				// A busy module ends the call with no write or message and leaves the screen open.
				// These states are checked after the module is refreshed through the caller's view
				// model.
				return;
			}
			if(WipModuleManager.SelectedModule.IsFileDownloadRunning())
			{
				return;
			}
			if(WipModuleManager.SelectedModule.IsStreaming())
			{
				return;
			}

			// The action stores its exceptions here, and they are checked after ShowDialog
			// returns. Other exception types are not caught in the action.
			DTPlusCameraCommonException rliotException = null;
			SocketException socketException = null;
			IOException ioException = null;
			var wm = new WindowManager();
			var wvm = new DTPlusCameraAppCommon.View.ProgressWindowViewModel("設定変更中", 100, (progress) =>
				{
					try
					{
						// Recording time is written first; if that write throws, the frame rate
						// write is skipped.
						RecordingTimeSetupExecuter.Exec(WipModuleManager.SelectedModule.IPAddress, RecordingTime);
						LogUtil.Info("録画時間設定完了。");
						FrameRateSetupExecuter.Exec(WipModuleManager.SelectedModule.IPAddress, FrameRate);
						LogUtil.Info("フレームレート設定完了。");
					}
					catch(DTPlusCameraCommonException e)
					{
						rliotException = e;
					}
					catch(SocketException e)
					{
						socketException = e;
					}
					catch(IOException e)
					{
						ioException = e;
					}
				}
			);
			wvm.Text = "しばらくお待ちください…";
			wvm.IsMarquee = true;
			wvm.CancelVisibility = System.Windows.Visibility.Collapsed;
			wm.ShowDialog(wvm);

			// Only one of these can be set, because the first exception ends the action. Any
			// failure leaves the screen open for a retry, and settingsDone stays false.
			if(rliotException != null)
			{
				//RLIOT_ERRORの場合
				string logMsg = "";
				string msgMsg = "";

				if(rliotException.id == DTPlusCameraCommonException.ExceptionCode.RecordingTimeSet)
				{
					logMsg = "録画時間設定処理中にエラーが発生しました。";
					msgMsg = $"{logMsg}\nDBOX+Cameraの状態を確認してください。";
				}
				else if(rliotException.id == DTPlusCameraCommonException.ExceptionCode.FrameRateSet)
				{
					logMsg = $"フレームレート設定処理中にエラーが発生しました。";
					msgMsg = $"{logMsg}\nDBOX+Cameraの状態を確認してください。";
				}
				else
				{
					logMsg = $"不明なエラーが発生しました。";
					msgMsg = $"{logMsg}\nDBOX+Cameraの状態を確認してください。";
				}

				LogUtil.Error(logMsg, rliotException);
				MsgUtil.ShowMessage(msgMsg);
			}
			else if(socketException != null)
			{
				LogUtil.Error("タイムアウト発生：", socketException);
				MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
			}
			else if(ioException != null)
			{
				LogUtil.Error("タイムアウト発生：", ioException);
				MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
			}
			else
			{
				MsgUtil.ShowMessage($"録画時間・フレームレートの設定処理が完了しました。");
				settingsDone = true;
				TryClose();
			}
		}

		/// <summary>
		/// キャンセル処理
		/// </summary>
		public void Cancel()
		{
			// Closes without writing anything, so settingsDone stays false.
			TryClose();
		}

		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);
		}
	}
}
