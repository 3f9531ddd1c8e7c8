/*
 * Starts streaming by sending StreamingStart with the UTF-8 bytes of recvPort_ as the payload and
 * the 30-second default timeout; for example, "5000" becomes 4 bytes. A reply containing "OK" is
 * success; anything else throws DTPlusCameraCommonException with UdpStreamingStartError.
 */
using System.Text;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// UDPストリーミング開始クラス
    /// </summary>
    public class UDPStreamingStarter
    {
        #region メソッド

        #region 外部からのアクセス向け

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">配信対象IP</param>
        /// <param name="recvPort_">配信ポート番号</param>
        public static void Exec(string ip_, string recvPort_)
        {
            LogUtil.Info("UDPストリーミング開始処理実行。");
            LogUtil.Info(string.Format("対象機器：{0}, {1}", ip_, recvPort_));
            string retStr = string.Empty;

            // The port is sent as text exactly as given, not as a number; a null recvPort_ makes
            // Encoding.GetBytes throw ArgumentNullException.
            byte[] payload = Encoding.UTF8.GetBytes(recvPort_);
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.StreamingStart);

            LogUtil.Debug(string.Format("UDPストリーミング開始処理実行結果:{0}", retStr));
            if (retStr.Contains("OK"))
            {
                LogUtil.Info("UDPストリーミング開始処理完了。");
            }
            else
            {
                LogUtil.Error("UDPストリーミング開始処理エラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.UdpStreamingStartError);
            }
        }
        #endregion
        #endregion
    }
}
