/*
 * Queries the device's frame-rate setting by sending STAdmin_FrameRate with an empty payload and a
 * 3-second timeout. The reply text is returned unchecked, and connection or timeout exceptions
 * propagate.
 */
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// フレームレート設定値問合せ実行クラス
    /// </summary>
    public class FrameRateQuery
    {
        /// <summary>
        /// タイムアウト（3000ms）
        /// </summary>
        private static readonly int Timeout = 3000;

        #region 外部からのアクセス向け

        /// <summary>
        /// フレームレート設定値問合せ実行
        /// </summary>
        /// <param name="ip_">フレームレート設定値問合せ実行対象IP</param>
        public static string Exec(string ip_)
        {
            LogUtil.Info("フレームレート設定値問合せ実行。");
            LogUtil.Info(string.Format("フレームレート設定値問合せ対象機器:{0}", ip_));
            string retStr = string.Empty;

            byte[] payload = new byte[0];
            // An empty string comes back when the reply is shorter than the packet header.
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.STAdmin_FrameRate, Timeout);

            LogUtil.Info(string.Format("フレームレート設定値問合せ実行結果:{0}", retStr));
            return retStr;
        }
        #endregion
    }
}
