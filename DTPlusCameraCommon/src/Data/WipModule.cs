/*
 * Holds what is known about one camera module: its network identity, signal strength, versions,
 * connection flag and two status enums. The public constructor parses the status and network
 * status from numeric strings and throws on any code it does not know. The internal constructors
 * take ready values, and one of them fills placeholders for a module known only by its MAC address
 * and name. Each Is... check compares Status with one value and, on a match, logs and shows a
 * message before returning true.
 */
using System;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Command;

namespace DTPlusCameraCommon.Data
{
    public class WipModule
    {
        #region Members

        /// <summary>
        /// An RSSI meaning the module is not currently received. The MAC-and-name constructor
        /// starts with it, and WipModuleManager keeps an equal constant of its own.
        /// </summary>
        public static readonly int MinimumRssiValue = -100;

        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public int Rssi { get; set; }
        public string DeveiceName { get; set; }
        public string Version { get; set; }
        public string CameraVersion { get; set; }

        /// <summary>
        /// カメラモジュールが存在するネットワークに接続しているかどうか
        /// </summary>
        public bool Connected { get; set; }

        /// <summary>
        /// カメラの状態
        /// </summary>
        public WipStatusDef Status { get; set; }

        /// <summary>
        /// ネットワークのインタフェース状態
        /// </summary>
        public WipNetworkStatusDef NetworkStatus { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Parses status_ and networkStatus_ with int.Parse, so a null or non-numeric string throws
        /// there, and an unknown code throws InvalidOperationException in the converters. In either
        /// case no object is created. Connected always starts as false here.
        /// </summary>
        public WipModule(string ip_, string mac_, int rssi_, string deviceName_, string version_, string cameraVersion_, string status_, string networkStatus_)
        {
            IPAddress = ip_;
            MACAddress = mac_;
            Rssi = rssi_;
            DeveiceName = deviceName_;
            Version = version_;
            CameraVersion = cameraVersion_;
            Connected = false;
            Status = ConvertWIPStatus(status_);
            NetworkStatus = ConvertWIPNetworkStatus(networkStatus_);
        }

        #region Private Methodss
        /// <summary>
        /// カメラ状態の数値をEnumに変換する
        /// </summary>
        /// <param name="status_">カメラ状態(数値)</param>
        /// <returns>カメラ状態(WipStatusDef)</returns>
        private WipStatusDef ConvertWIPStatus(string status_)
        {
            WipStatusDef convStatus = WipStatusDef.UnconfirmedState;
            // Only "1" to "9" are accepted, each mapping to the enum member with the same number,
            // so "8" becomes Recording. "0", "10" or anything else throws, so UnconfirmedState
            // never comes from this path.
            switch (int.Parse(status_))
            {
                // カメラエラー
                case 1:
                    convStatus = WipStatusDef.CameraError;
                    break;
                // SDマウントエラー
                case 2:
                    convStatus = WipStatusDef.SDMountError;
                    break;
                // 録画エラー
                case 3:
                    convStatus = WipStatusDef.SDWriteError;
                    break;
                // 時計エラー
                case 4:
                    convStatus = WipStatusDef.ClockError;
                    break;
                // ファームウェアアップデート中
                case 5:
                    convStatus = WipStatusDef.FirmwareUpdateRunning;
                    break;
                // ファイルダウンロード中
                case 6:
                    convStatus = WipStatusDef.FileDownloadRunning;
                    break;
                // ストリーミング再生中
                case 7:
                    convStatus = WipStatusDef.StreamingRunning;
                    break;
                // 録画中
                case 8:
                    convStatus = WipStatusDef.Recording;
                    break;
                // 起動中
                case 9:
                    convStatus = WipStatusDef.Starting;
                    break;
                default:
                    throw new InvalidOperationException("不正なデータが入力されました。");
            }
            return convStatus;
        }

        /// <summary>
        /// Every status except UnconfirmedState has a text. A module built by the MAC-and-name
        /// constructor still holds UnconfirmedState, so calling this on it throws
        /// InvalidOperationException.
        /// </summary>
        public string FetchWIPStatusToString()
        {
            string convString = "";
            switch (this.Status)
            {
                // カメラエラー
                case WipStatusDef.CameraError:
                    convString = "カメラエラー";
                    break;
                // SDマウントエラー
                case WipStatusDef.SDMountError:
                    convString = "SDマウントエラー";
                    break;
                // SD書込みエラー
                case WipStatusDef.SDWriteError:
                    convString = "SD書込みエラー";
                    break;
                // ストリーミング再生中
                case WipStatusDef.StreamingRunning:
                    convString = "ストリーミング再生中";
                    break;
                // 時計エラー
                case WipStatusDef.ClockError:
                    convString = "時計エラー";
                    break;
                // 録画中
                case WipStatusDef.Recording:
                    convString = "録画中";
                    break;
                // ファイルダウンロード中
                case WipStatusDef.FileDownloadRunning:
                    convString = "ファイルダウンロード中";
                    break;
                // ファームウェアアップデート中
                case WipStatusDef.FirmwareUpdateRunning:
                    convString = "ファームウェアアップデート中";
                    break;
                // 起動中
                case WipStatusDef.Starting:
                    convString = "起動中";
                    break;
                default:
                    throw new InvalidOperationException("不正なデータが入力されました。");
            }
            return convString;
        }

        /// <summary>
        /// ネットワーク接続状態の数値をEnumに変換する
        /// </summary>
        /// <param name="networkStatus_">ネットワーク接続状態(数値)</param>
        /// <returns>ネットワーク接続状態(WipNetworkStatusDef)</returns>
        private WipNetworkStatusDef ConvertWIPNetworkStatus(string networkStatus_)
        {
            WipNetworkStatusDef convStatus = WipNetworkStatusDef.UnconfirmedState;
            // Only "0" (Ethernet) and "1" (Wifi) are accepted, matching the enum values. Any other
            // code throws.
            switch (int.Parse(networkStatus_))
            {
                // ehernet
                case 0:
                    convStatus = WipNetworkStatusDef.Ethernet;
                    break;
                // wifi
                case 1:
                    convStatus = WipNetworkStatusDef.Wifi;
                    break;
                default:
                    throw new InvalidOperationException("不正なデータが入力されました。");
            }
            return convStatus;
        }

        /// <summary>
        /// Placeholder for a module known only by its MAC and name: empty IP and versions, RSSI at
        /// MinimumRssiValue, both statuses UnconfirmedState, and not connected.
        /// </summary>
        internal WipModule(string mac_, string deviceName_)
        {
            IPAddress = string.Empty;
            MACAddress = mac_;
            Rssi = MinimumRssiValue;
            DeveiceName = deviceName_;
            Version = string.Empty;
            CameraVersion = string.Empty;
            Connected = false;
            Status = WipStatusDef.UnconfirmedState;
            NetworkStatus = WipNetworkStatusDef.UnconfirmedState;
        }

        /// <summary>
        /// Values 1 to 9 equal the numeric status codes that the public constructor parses.
        /// UnconfirmedState (10) is only ever set directly.
        /// </summary>
        public enum WipStatusDef
        {
            CameraError = 1,            // カメラエラー
            SDMountError = 2,           // SDマウントエラー
            SDWriteError = 3,           // SD書込みエラー
            ClockError = 4,             // 時計エラー
            FirmwareUpdateRunning = 5,  // ファームウェアアップデート中
            FileDownloadRunning = 6,    // カメラ、ログファイルダウンロード中
            StreamingRunning = 7,       // ストリーミング再生中
            Recording = 8,              // 録画中
            Starting = 9,               // 起動中
            UnconfirmedState = 10,      // 不明
        }

        /// <summary>
        /// 0 and 1 equal the parsed network codes. UnconfirmedState (2) is only set directly, and
        /// GetNetworkStateString shows it as the unknown-state text.
        /// </summary>
        public enum WipNetworkStatusDef
        {
            Ethernet = 0,
            Wifi =1,
            UnconfirmedState = 2,      // 不明
        }

        /// <summary>
        /// Takes already converted values without parsing or checks. WipModuleManager.UpdateList
        /// uses it to append a copy of an incoming module with Connected set to true.
        /// </summary>
        internal WipModule(string ip_, string mac_, int rssi_, string deviceName_, string version_, string cameraVersion_, bool connected_, WipStatusDef status_, WipNetworkStatusDef networkStatus_)
        {
            IPAddress = ip_;
            MACAddress = mac_;
            Rssi = rssi_;
            DeveiceName = deviceName_;
            Version = version_;
            CameraVersion = cameraVersion_;
            Connected = connected_;
            Status = status_;
            NetworkStatus = networkStatus_;
        }
        #endregion
        #endregion

        #region Public Methods

        #region Status Check Methods
        /// <summary>
        /// カメラのステータスをチェックして
        /// ファームウェーのアップデート中だったらtrueを返す
        /// </summary>
        /// <returns>ファームウェアのアップデート中ならtrue</returns>
        public bool IsFirmwareUpdateRunning()
        {
            // Each of these checks has side effects on a match: it logs and calls
            // MsgUtil.ShowMessage before returning true. Call them only where showing that message
            // is wanted; a false result does nothing else.
            if (this.Status == WipStatusDef.FirmwareUpdateRunning)
            {
                LogUtil.Info("選択された機器がファームウェアアップデート中のため、処理を中断");
                MsgUtil.ShowMessage("選択された機器は、ファームウェアアップデート中のため、処理を中断します。");
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラのステータスをチェックして
        /// ストリーミング再生中だったらtrueを返す
        /// </summary>
        /// <returns>ストリーミング再生中ならtrue</returns>
        public bool IsStreaming()
        {
            if (this.Status == WipStatusDef.StreamingRunning)
            {
                LogUtil.Info("選択された機器がストリーミング再生中のため、処理を中断");
                MsgUtil.ShowMessage("選択された機器は、ストリーミング再生中です。\nストリーミング再生を停止し、ステータスが「録画中」になった後に\n機器への操作を行って下さい。");
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラのステータスをチェックして
        /// ファイルダウンロード中だったらtrueを返す
        /// </summary>
        /// <returns>ファイルダウンロード中ならtrue</returns>
        public bool IsFileDownloadRunning()
        {
            if (this.Status == WipStatusDef.FileDownloadRunning)
            {
                LogUtil.Info("選択された機器がファイルダウンロード中のため、処理を中断");
                MsgUtil.ShowMessage("選択された機器は、ファイルダウンロード中のため、処理を中断します。");
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラのステータスをチェックして
        /// SDカードマウントエラーだったらtrueを返す
        /// </summary>
        /// <returns>SDカードマウントエラーならtrue</returns>
        public bool IsSDCardMountError()
        {
            if (this.Status == WipStatusDef.SDMountError)
            {
                LogUtil.Info("選択された機器がSDカードマウントエラーのため、処理を中断");
                MsgUtil.ShowMessage("選択された機器は、SDカードマウントエラーが発生しているため、処理を中断します。");
                return true;
            }
            return false;
        }

        /// <summary>
        /// カメラのネットワークステータスをチェックして
        /// 有線か無線かも返す
        /// </summary>
        /// <returns>有線・無線状態を返す</returns>
        public string GetNetworkStateString()
        {
            string statusStr = "";
            // Unlike FetchWIPStatusToString, an UnconfirmedState or other value falls through to
            // fallback text instead of throwing.
            if (this.NetworkStatus == WipNetworkStatusDef.Ethernet)
            {
                statusStr = "Ethernet";
            }
            else if (this.NetworkStatus == WipNetworkStatusDef.Wifi)
            {
                statusStr = "無線LAN";
            }
            else
            {
                statusStr = "不明な接続状態";
            }
            return statusStr;
        }
        #endregion
        #endregion
    }
}
