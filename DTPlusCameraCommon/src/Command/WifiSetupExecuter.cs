/*
 * Sends a wireless LAN setting to a camera under the edit-Wi-Fi command. The payload is UTF-8 text
 * of the form "psk2,<ssid>,<password>,", trailing comma included. A reply containing "OK" anywhere
 * counts as success; anything else throws WifiSettingError.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using System;
using System.Text;

namespace DTPlusCameraCommon.Command
{
    public class WifiSetupExecuter
    {
        public static void Exec(string ip_, string ssid_, string password_)
        {
            LogUtil.Info("無線LANセットアップ実行。");
            LogUtil.Info($"無線LANセットアップ対象{ip_}");

            var ret = string.Empty;
           
            // Nothing is escaped, so a comma inside the SSID or password adds an extra field to
            // the text.
            var buffer_str = string.Format("psk2,{0},{1},", ssid_, password_);
            var buffer = Encoding.UTF8.GetBytes(buffer_str);
            ret = ExecuteCmd.Exec(ip_, buffer, Common.Constants.WipCommandConstans.EditWifiSetupCommand);
            LogUtil.Debug($"無線LANセットアップ実行結果:{ret}");
            if (ret.Contains("OK"))
            {
                LogUtil.Info("無線LANセットアップ完了。");
                return;
            }
            else
            {
                LogUtil.Error("無線LANセットアップエラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.WifiSettingError);
            }
        }
    }
}
