/*
 * Extends a running stream by sending StreamingExtension with an empty payload and a 3-second
 * timeout. A reply without "OK" throws UdpStreamingExtendError. Normal progress is logged at Debug
 * level; only failures go to Error, with the device address in the message.
 */
using System;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// UDPストリーミング延長クラス
    /// </summary>
    public class UDPStreamingExtender
    {
        /// <summary>
        /// タイムアウト値
        /// </summary>
        /// 送信間隔は毎秒20回ペースが理想だが 
        /// カメラ内部の制約もあるため、1秒間の送信間隔で処理
        /// 3秒タイムアウトは、1回の送信失敗を許容するため
        private static readonly int Timeout = 3 * 1000;
        #region 外部からのアクセス向け

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">配信対象IP</param>
        public static void Exec(string ip_)
        {
            LogUtil.Debug("UDPストリーミング延長処理実行。");
            LogUtil.Debug(string.Format("対象機器:{0}", ip_));
            string retStr = string.Empty;

            byte[] payload = new byte[0];
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.StreamingExtension, Timeout);

            LogUtil.Debug(string.Format("UDPストリーミング延長処理実行結果:{0}", retStr));
            // Substring test, so "OK" anywhere counts. Socket and timeout exceptions from
            // ExecuteCmd propagate before this check is reached.
            if (!retStr.Contains("OK"))
            {
                LogUtil.Error("UDPストリーミング延長処理エラー。" + " : " + ip_);
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.UdpStreamingExtendError);
            }
        }
        #endregion
    }
}
