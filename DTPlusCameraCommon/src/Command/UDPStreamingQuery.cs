/*
 * Queries the device's streaming state with StreamingStateQuiry, using an empty payload and a
 * 3-second timeout. The reply text is returned without interpretation.
 */
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// UDPストリーミング状態問合せ実行クラス
    /// </summary>
    public class UDPStreamingQuery
    {
        /// <summary>
        /// タイムアウト（3000ms）
        /// </summary>
        private static readonly int Timeout = 3000;

        #region 外部からのアクセス向け

        /// <summary>
        /// UDPストリーミング状態問合せ実行
        /// </summary>
        /// <param name="ip_">UDPストリーミング状態問合せ実行対象IP</param>
        public static string Exec(string ip_)
        {
            LogUtil.Info("UDPストリーミング状態問合せ処理実行。");
            LogUtil.Info(string.Format("対象機器:{0}", ip_));
            string retStr = string.Empty;

            byte[] payload = new byte[0];
            // Connection and read-timeout exceptions from ExecuteCmd propagate to the caller.
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.StreamingStateQuiry, Timeout);

            LogUtil.Info(string.Format("UDPストリーミング状態問合せ実行結果:{0}", retStr));
            return retStr;
        }
        #endregion
    }
}
