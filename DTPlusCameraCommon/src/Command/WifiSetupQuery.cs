/*
 * Reads a camera's current wireless LAN settings with command 0x0138, an empty payload and a 2000
 * ms timeout, then returns the reply text.
 */
using DTPlusCameraCommon.Common.Log;
using System;

namespace DTPlusCameraCommon.Command
{
    public class WifiSetupQuery
    {
        /// <param name="ip_">取得対象のIPアドレス</param> 
        public static string Exec(string ip_)
        {
            LogUtil.Info("無線LANの設定取得処理実行。");
            LogUtil.Info($"無線LANの設定取得処理対象機器:{ip_}");

            var ret = string.Empty;
            var buffer = new byte[0];
            ret = ExecuteCmd.Exec(ip_, buffer, 0x0138, 2000);
            // Only the exact reply "FAILED" raises an error. Any other reply, including an empty
            // one, is logged and returned as is.
            if (ret == "FAILED")
            {
                throw new InvalidOperationException("無線LANの設定取得処理エラー。");
            }
            LogUtil.Info($"無線LANの設定取得処理実行結果:{ret}");

            return ret;
        }
    }
}
