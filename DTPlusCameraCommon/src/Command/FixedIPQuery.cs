/*
 * Reads the device's fixed-IP setting by sending CmdFixedIPInfo with an empty payload and a
 * 2-second timeout, and returns the reply text as is. Only a reply exactly equal to "FAILED"
 * throws InvalidOperationException. Any other text, including an empty string, is returned to the
 * caller.
 */
using System;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// 固定IP情報取得クラス
    /// </summary>
    public class FixedIPQuery
    {
        #region メソッド

        #region 外部からのアクセス向け

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">固定IP情報取得処理対象IP</param>
        /// 
        public static string Exec(string ip_)
        {
            LogUtil.Info("固定IPの取得処理実行。");
            LogUtil.Info(string.Format("固定IPの取得処理対象機器:{0}", ip_));
            string retStr = string.Empty;

            byte[] payload = new byte[0];
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.CmdFixedIPInfo, 2 * 1000);

            // Exact, case-sensitive comparison; a reply that merely contains FAILED is returned as
            // a value.
            if (retStr == "FAILED")
            {
                throw new InvalidOperationException("固定IPの取得処理エラー。");
            }

            LogUtil.Info(string.Format("固定IPの取得処理実行結果:{0}", retStr));

            return retStr;
        }
        #endregion
        #endregion
    }
}
