/*
 * Reads the camera's brightness, saturation and contrast from the device at the given IP, shows
 * them, and then sends each slider change to the selected module from a background task that polls
 * every 500 ms. The property setters only raise a flag. The polling loop clears that flag and
 * writes all three current values. The Setting button writes once more, and Cancel writes back the
 * raw strings first read. Both paths write through SetCameraColorValue under one lock, and closing
 * the screen ends the loop.
 */
using System;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.IO;
using Caliburn.Micro;

using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Data;

namespace DTPlusCamera.View
{
	/// <summary>
	/// カメラ色調整設定ViewModel
	/// </summary>
	public class CameraColorSettingsViewModel : Screen, ICameraColorSettingsViewModel
	{
		/// <summary>
		/// 画面名称
		/// </summary>
		private const string FormName = "色調整画面";

		/// <summary>
		/// 設定エラー（true：エラー有り、false：エラー無し）
		/// </summary>
		public static bool settingsErr { get; private set; }

		/// <summary>
		/// カメラの色調整値の設定実施指示
		/// （値変更時に、設定処理スレッドに対し設定の実施を指示する用）
		/// </summary>
		private bool isEnableSetting { get; set; }

		/// <summary>
		/// 明るさ初期値
		/// </summary>
		private string initBrightnessVal { get; set; }

		/// <summary>
		/// 彩度初期値
		/// </summary>
		private string initSaturationVal { get; set; }

		/// <summary>
		/// コントラスト初期値
		/// </summary>
		private string initContrastVal { get; set; }

		/// <summary>
		/// 明るさ値
		/// </summary>
		private int _brightnessValue = 0;

		/// <summary>
		/// Each assignment raises the write flag as well as the change notice, even those made
		/// while loading, so a write of all three values is queued. SaturationValue and
		/// ContrastValue work the same way.
		/// </summary>
		public int BrightnessValue
		{
			get { return _brightnessValue; }
			set
			{
				_brightnessValue = value;
				NotifyOfPropertyChange(() => BrightnessValue);

				//設定を実施する
				isEnableSetting = true;
			}
		}

		/// <summary>
		/// 明るさ値テキスト
		/// </summary>
		private string _brightnessValueText;

		/// <summary>
		/// Display text only; assigning it queues no write.
		/// </summary>
		public string BrightnessValueText
		{
			get { return _brightnessValueText; }
			set
			{
				_brightnessValueText = value;
				NotifyOfPropertyChange(() => BrightnessValueText);
			}
		}

		/// <summary>
		/// 彩度値
		/// </summary>
		private int _saturationValue = 0;

		public int SaturationValue
		{
			get { return _saturationValue; }
			set
			{
				_saturationValue = value;
				NotifyOfPropertyChange(() => SaturationValue);

				//設定を実施する
				isEnableSetting = true;
			}
		}

		/// <summary>
		/// 彩度値テキスト
		/// </summary>
		private string _saturationValueText;

		public string SaturationValueText
		{
			get { return _saturationValueText; }
			set
			{
				_saturationValueText = value;
				NotifyOfPropertyChange(() => SaturationValueText);
			}
		}

		/// <summary>
		/// コントラスト値
		/// </summary>
		private int _contrastValue = 0;

		public int ContrastValue
		{
			get { return _contrastValue; }
			set
			{
				_contrastValue = value;
				NotifyOfPropertyChange(() => ContrastValue);

				//設定を実施する
				isEnableSetting = true;
			}
		}

		/// <summary>
		/// コントラスト値テキスト
		/// </summary>
		private string _contrastValueText;

		public string ContrastValueText
		{
			get { return _contrastValueText; }
			set
			{
				_contrastValueText = value;
				NotifyOfPropertyChange(() => ContrastValueText);
			}
		}

		/// <summary>
		/// 設定スレッドから、本コントロールの終了が呼ばれた際のフラグ
		/// </summary>
		private volatile bool isSettingThread = true;

		/// <summary>
		/// 設定ボタンと設定スレッドの装置への書込みを排他するためのロック
		/// </summary>
		private readonly object settingLock = new object();

		/// <summary>
		/// 色調整Viewモデル
		/// </summary>
		public CameraColorSettingsViewModel(string ip_)
		{
			LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

			isEnableSetting = false;

			//初期値は装置から取得できるまで未設定(null)とする。
			initBrightnessVal = null;
			initSaturationVal = null;
			initContrastVal = null;

			//設定されている値を取得し、表示を行う
			DisplayCameraColorValue(ip_);

			// This reset runs after loading, which raised the write flag through the property
			// setters. Without it, the loop would start by writing the values it had just read
			// back to the device.
			isSettingThread = true;
			settingsErr = false;

			//値の任意設定ボタン押下による、「設定実施フラグ」を初期化
			isEnableSetting = false;

			//「色調整(明るさ、彩度、コントラスト)値設定スレッド」を起動
			SettingThreadLoop();
		}

		/// <summary>
		/// 設定処理
		/// </summary>
		public void Setting()
		{
			LogUtil.Info(FormName, "設定", "色調整設定値 = " + BrightnessValue + ";" + SaturationValue + ";" + ContrastValue + ";0");

			// Writes the current values once more under the shared lock. The success message
			// appears only when the write returns true; on failure, SetCameraColorValue has
			// already shown its own message.
			if (SetCameraColorValue(BrightnessValue.ToString(), SaturationValue.ToString(), ContrastValue.ToString()))
			{
				MsgUtil.ShowMessage("色調整値の設定処理が完了しました。");
			}

			// Closes whether or not the write succeeded, and the close stops the polling loop in
			// OnDeactivate.
			TryClose();
		}

		/// <summary>
		/// キャンセル処理
		/// </summary>
		public void Cancel()
		{
			//値変更して、キャンセルされた場合は、装置に設定されていた値に戻す（取得できなかった場合は何も書き込まない）
			if (initBrightnessVal != null && initSaturationVal != null && initContrastVal != null)
			{
				// Writes back the strings read at load time, undoing whatever the loop already
				// sent. The loop keeps running until the close below.
				SetCameraColorValue(initBrightnessVal, initSaturationVal, initContrastVal);
			}

			TryClose();
		}

		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);

			if(close)
			{
				//単位の任意設定ボタン押下による値変更の待ち処理スレッドを終了
				isSettingThread = false;
			}
		}

		/// <summary>
		/// 現在の色調整値表示処理
		/// </summary>
		private void DisplayCameraColorValue(string ip_)
		{
			LogUtil.Info("色調整設定値取得・表示処理開始。");

			string res = null;

			var wm = new WindowManager();
			// The query runs inside a modal progress window, and res is read once ShowDialog
			// returns. An exception in the query is only logged, which leaves res null.
			var wvm = new DTPlusCameraAppCommon.View.ProgressWindowViewModel("色調整値情報取得中", 100, (progress) =>
				{
					try
					{
						res = CameraColorQuery.Exec(ip_);
					}
					catch(Exception e)
					{
						LogUtil.Error("色調整値情報取得中にエラーが発生しました。", e);
					}
				}
			);
			wvm.CancelVisibility = System.Windows.Visibility.Collapsed;
			wvm.IsMarquee = true;
			wm.ShowDialog(wvm);

			// On a failed read the init values stay null, so a later cancel writes nothing.
			if(res == null || res.Equals("FAIL"))
			{
				// The zeros below go through the setters and raise the write flag, but the
				// constructor clears it after loading, so they are not sent to the device.
				MsgUtil.ShowErrorMessage("色調整値情報取得中にエラーが発生しました。");

				//モジュールに設定されている、以下の設定値が取得できない場合は、0で表示する
				BrightnessValue = 0;
				BrightnessValueText = 0.ToString();
				SaturationValue = 0;
				SaturationValueText = 0.ToString();
				ContrastValue = 0;
				ContrastValueText = 0.ToString();
				return;
			}

			// The reply is taken as three ';'-separated fields in brightness, saturation, contrast
			// order, e.g. "10;20;30". The raw strings are kept for Cancel before parsing. If the
			// reply is "10;20", readValues[2] throws after two init values are set,
			// initContrastVal stays null, and Cancel then writes nothing.
			try
			{
				//色調整設定値を表示する
				string[] readValues = res.Split(new char[] { ';' });

				//初期値取得
				initBrightnessVal = readValues[0];
				initSaturationVal = readValues[1];
				initContrastVal = readValues[2];

				//明るさ
				BrightnessValue = int.Parse(readValues[0]);
				BrightnessValueText = (BrightnessValue).ToString();

				//彩度
				SaturationValue = int.Parse(readValues[1]);
				SaturationValueText = (SaturationValue).ToString();

				//コントラスト
				ContrastValue = int.Parse(readValues[2]);
				ContrastValueText = (ContrastValue).ToString();
			}
			catch(Exception e)
			{
				LogUtil.Error("色調整設定値表示中にエラーが発生しました。", e);
				MsgUtil.ShowErrorMessage("色調整設定値表示中にエラーが発生しました。");
				return;
			}

			LogUtil.Info("色調整設定値取得・表示処理完了。");
		}

		/// <summary>
		/// 設定処理スレッドループ
		/// </summary>
		private void SettingThreadLoop()
		{
			// Polls every 500 ms while isSettingThread is true, so several changes within one
			// interval collapse into a single write of the latest values.
			Task.Run
			(
				() =>
				{
					//色調整(明るさ、彩度、コントラスト)値設定スレッドループ
					while(isSettingThread)
					{
						// The flag is cleared before the write, so a change made during the write
						// raises it again and is sent on a later pass.
						if(isEnableSetting)
						{
							//設定処理フラグ ON をOffに戻す
							isEnableSetting = false;
							//設定値を設定する
							SetCameraColorValue(BrightnessValue.ToString(), SaturationValue.ToString(), ContrastValue.ToString());
						}

						//設定実施がされていない場合は、処理しない
						System.Threading.Thread.Sleep(500);
					}
				}
			);
		}

		/// <summary>
		/// 色調整値の設定実施
		/// </summary>
		/// <param name="brightness_">明るさ</param>
		/// <param name="saturation_">彩度</param>
		/// <param name="contrast_">コントラスト</param>
		private bool SetCameraColorValue(string brightness_, string saturation_, string contrast_)
		{
			// The write goes to the selected module's address, not to the IP given to the
			// constructor. With no module selected, nothing is sent and the failure is recorded
			// without a message.
			if(WipModuleManager.SelectedModule == null)
			{
				settingsErr = true;
				return false;
			}

			// Exceptions are stored and handled after the try, so messages and closing happen
			// outside the lock. Exception types other than these three propagate to the caller.
			DTPlusCameraCommonException error = null;
			SocketException errorS = null;
			IOException errorI = null;
			try
			{
				//コマンド実行（色調整値設定）
				lock(settingLock)
				{
					// The lock keeps a button write and a loop write from reaching the device at
					// the same time.
					CameraColorSetupExecuter.Exec(WipModuleManager.SelectedModule.IPAddress, brightness_, saturation_, contrast_);
				}
				LogUtil.Debug("色調整値設定完了。");
			}
			catch(DTPlusCameraCommonException e)
			{
				error = e;
			}
			catch(SocketException e)
			{
				errorS = e;
			}
			catch(IOException e)
			{
				errorI = e;
			}

			if(error != null)
			{
				string logMsg = "";
				string msgMsg = "";

				if(error.id == DTPlusCameraCommonException.ExceptionCode.CameraColorSet)
				{
					logMsg = "色調整値設定処理中にエラーが発生しました。";
					msgMsg = "色調整値定処理中にエラーが発生しました。\nDBOX+Cameraの状態を確認してください。";
				}
				else
				{
					logMsg = "不明なエラーが発生しました。";
					msgMsg = $"{logMsg}\nDBOX+Cameraの状態を確認してください。";
				}

				LogUtil.Error(logMsg, error);
				MsgUtil.ShowMessage(msgMsg);
				settingsErr = true;
				// Each failure path closes the screen, which stops the loop, and returns false so
				// that Setting skips its success message.
				TryClose();
				return false;
			}

			if(errorS != null)
			{
				LogUtil.Error("タイムアウト発生：", errorS);
				MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
				settingsErr = true;
				TryClose();
				return false;
			}

			if(errorI != null)
			{
				LogUtil.Error("タイムアウト発生：", errorI);
				MsgUtil.ShowMessage("設定処理実行中にエラーが発生しました。\nDBOX+Cameraとのネットワーク接続状況を確認してください。");
				settingsErr = true;
				TryClose();
				return false;
			}

			return true;
		}
	}
}
