/*
 * Reads the device's NTP setting with STAdmin_NTPSync, using an empty payload and a 2-second
 * timeout. Only an exact "FAILED" reply throws InvalidOperationException; any other text is
 * returned unchanged.
 */
using System;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// NTPの同期先情報を問い合わせるクラス
    /// </summary>
    public class NTPSetupQuery
    {
        #region 公開メソッド

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">対象IP</param>
        public static string Exec(string ip_)
        {
            LogUtil.Info("NTPの同期先情報取得処理実行。");
            LogUtil.Info(string.Format("NTPの同期先情報取得処理対象機器:{0}", ip_));

            string retStr = string.Empty;

            byte[] payload = new byte[0];
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.STAdmin_NTPSync, 2 * 1000);

            // Exact, case-sensitive comparison, as in FixedIPQuery.
            if (retStr == "FAILED")
            {
                throw new InvalidOperationException("NTPの同期先情報取得処理エラー。");
            }

            LogUtil.Info(string.Format("NTPの同期先情報取得処理実行結果:{0}", retStr));

            return retStr;
        }
        #endregion
    }
}
