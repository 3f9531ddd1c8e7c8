/*
 * Sets the device's NTP server by sending SetNtpSync whose payload is the UTF-8 bytes of ntpURL_,
 * with the 30-second default timeout. A reply containing "OK" is success; anything else throws
 * InvalidOperationException.
 */
using System.Text;
using System;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// NTPの同期先を設定するクラス
    /// </summary>
    public class NTPSetupExecuter
    {
        #region 公開メソッド

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">対象IP</param>
        /// <param name="ntpURL_">NTPサーバのアドレス文字列</param>
        public static void Exec(string ip_, string ntpURL_)
        {

            LogUtil.Info("NTP同期先設定変更処理実行。");
            LogUtil.Info(string.Format("NTP同期先設定変更処理対象{0}", ip_));

            string retStr = string.Empty;

            // A null ntpURL_ makes Encoding.GetBytes throw ArgumentNullException before any
            // connection is opened.
            byte[] payload = Encoding.UTF8.GetBytes(ntpURL_);
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.SetNtpSync);
            LogUtil.Debug(string.Format("NTP同期先設定変更処理実行結果:{0}", retStr));

            if (retStr.Contains("OK"))
            {
                LogUtil.Info("NTP同期先設定変更処理完了。");
            }
            else
            {
                LogUtil.Error("NTP同期先設定変更処理エラー。");
                throw new InvalidOperationException("NTP同期先設定変更処理エラー。");
            }
        }

        #endregion
    }
}
