/*
 * Keeps one static list of camera modules keyed by MAC address, plus the module the user has
 * selected. UpdateList decides what to do with each incoming report. Below the configured RSSI
 * threshold, a listed module is marked disconnected and a disconnect command is sent to the
 * reported IP. Otherwise, the listed module is overwritten, or a connected copy is appended. Init
 * must run first, because ModuleList is null until then.
 */
using System;
using System.Collections.Generic;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Common.Config;

namespace DTPlusCameraCommon.Data
{
    public static class WipModuleManager
    {
        public static readonly int MinimumRssiValue = -100;

        // 現在選択されてるカメラモジュール
        public static WipModule SelectedModule { get; set; }

        // 親機から取得したカメラモジュールのリスト
        public static List<WipModule> ModuleList { get; private set; }

        public static void Init()
        {
            ModuleList = new List<WipModule>();
        }

        /// <summary>
        /// 取得したカメラモジュールリストを更新する
        /// </summary>
        public static void UpdateList(WipModule data_)
        {
            // RSSI値チェック (敷設後のカメラは対象外とする)
            if (data_.Rssi < int.Parse(AppConfig.Values.ConnectRssiThreshold))
            {
                // リストに登録されているMACアドレス、かつ、取得したRSSI値を満たしていない(WIPが見えていない状態)
                // 　この場合は、閾値以下の場合は一律方でネットワークから切断する(リストから削除する)
                if (IsContainMac(data_.MACAddress))
                {
                    // Only the first matching entry is marked. The threshold is parsed from config
                    // on every call, so a non-numeric value throws FormatException. With a
                    // threshold of -70, an RSSI of -71 takes this branch, while -70 and above do
                    // not.
                    for (int i = 0; i < ModuleList.Count; i++)
                    {
                        if (ModuleList[i].MACAddress.Equals(data_.MACAddress))
                        {
                            ModuleList[i].Connected = false;
                            ModuleList[i].Rssi = MinimumRssiValue;
                            break;
                        }
                    }
                }
                // 切断処理
                LogUtil.Info(string.Format("ネットワーク切断処理実行。 {0}, {1}, {2} 閾値：{3}",
                            data_.IPAddress, data_.Rssi, data_.MACAddress, int.Parse(AppConfig.Values.ConnectRssiThreshold)));
                // Runs even when the MAC was not in the list. Any exception from Disconnecter.Exec
                // is logged and swallowed, so UpdateList does not throw because of it.
                try
                {
                    Disconnecter.Exec(data_.IPAddress);
                }
                catch (Exception e)
                {
                    LogUtil.Error("ネットワーク切断コマンド実行時にエラーが発生しました。", e);
                }
            }
            else
            {
                if (IsContainMac(data_.MACAddress))
                {
                    // There is no break here, so every entry with this MAC is overwritten. The
                    // entry objects stay the same, so a SelectedModule pointing at one of them
                    // sees the new values.
                    for (int i = 0; i < ModuleList.Count; i++)
                    {
                        if (ModuleList[i].MACAddress.Equals(data_.MACAddress))
                        {
                            ModuleList[i].DeveiceName = data_.DeveiceName;
                            ModuleList[i].Version = data_.Version;
                            ModuleList[i].CameraVersion = data_.CameraVersion;
                            ModuleList[i].Rssi = data_.Rssi;
                            ModuleList[i].IPAddress = data_.IPAddress;
                            ModuleList[i].Connected = true;
                            ModuleList[i].Status = data_.Status;
                            ModuleList[i].NetworkStatus = data_.NetworkStatus;
                        }
                    }
                    return;
                }
                // New MACs get a fresh WipModule marked as connected rather than data_ itself, so
                // later changes to data_ do not reach the list.
                ModuleList.Add(new WipModule(data_.IPAddress, data_.MACAddress, data_.Rssi, data_.DeveiceName, data_.Version, data_.CameraVersion, true, data_.Status, data_.NetworkStatus));
            }
        }

        /// <summary>
        /// 親機に接続したデータから、すでにリストに登録されているものかどうかを判定する
        /// </summary>
        /// <param name="mac_">接続テーブルを検索するためのキー</param>
        /// <returns></returns>
        public static bool IsContainMac(string mac_)
        {
            // An exact, case-sensitive string comparison, so MACs written in a different format
            // count as different modules.
            for (int i = 0; i < ModuleList.Count; i++)
            {
                if (ModuleList[i].MACAddress.Equals(mac_))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// モジュールリストの接続状態をすべて切る
        /// </summary>
        public static void ResetRssi()
        {
            // Unlike ResetConnectStatus, this also drops every RSSI to MinimumRssiValue.
            for (int i = 0; i < ModuleList.Count; i++)
            {
                ModuleList[i].Rssi = MinimumRssiValue;
                ModuleList[i].Connected = false;
            }
        }

        /// <summary>
        /// モジュールリストの接続状態をすべて切る
        /// </summary>
        public static void ResetConnectStatus()
        {
            for (int i = 0; i < ModuleList.Count; i++)
            {
                ModuleList[i].Connected = false;
            }
        }

        /// <summary>
        /// マックアドレスの最後の6桁の数値のみ取り出しカメラごとに対応
        /// データダウンロード先のフォルダ名として使用する
        /// </summary>
        /// <returns>6桁のマックアドレスの数値部分</returns>
        public static string GetDLDirMacString()
        {
            // Removes the colons and takes characters 6 to 11, the last three octets of a 12-digit
            // MAC. Throws if SelectedModule is null or fewer than 12 characters remain.
            return SelectedModule.MACAddress.Replace(":", "").Substring(6, 6);
        }
    }
}
