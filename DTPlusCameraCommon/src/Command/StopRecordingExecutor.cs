/*
 * Sends CmdStopRecording with an empty payload and a 3-second timeout, and requires the reply to
 * be exactly "OK"; otherwise it throws StopRecordingError. IOException, SocketException and this
 * library's own exception pass through unchanged. Any other exception is logged and replaced by
 * UnknownStateError.
 */
using System;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// 割込み保存実行クラス
    /// </summary>
    public class StopRecordingExecutor
    {
        #region メンバー変数

        private static readonly int Timeout = 3 * 1000;
        #endregion


        #region メソッド

        #region 公開メソッド

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">割込み保存実行対象IP</param>
        public static void Exec(string ip_)
        {
            try
            {
                LogUtil.Info("割込み保存実行。");
                LogUtil.Info(string.Format("割込み保存対象機器:{0}", ip_));

                string retStr = string.Empty;
                byte[] payload = new byte[] { };

                // 割り込み保存処理
                retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.CmdStopRecording, Timeout);
                LogUtil.Info(string.Format("割込み保存実行結果:{0}", retStr));

                // Exact, case-sensitive comparison; an empty reply or "OK" with extra text both
                // fail.
                if (retStr != "OK")
                {
                    LogUtil.Error("割込み保存処理中にエラーが発生しました。");
                    throw new DTPlusCameraCommonException(
                        DTPlusCameraCommonException.ExceptionCode.StopRecordingError);
                }
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (System.Net.Sockets.SocketException)
            {
                throw;
            }
            catch (DTPlusCameraCommonException)
            {
                // Without this catch, the StopRecordingError thrown above would fall to the
                // general handler and be rewrapped as UnknownStateError.
                throw;
            }
            catch (Exception ex)
            {
                // The original exception reaches only the log; the caller sees only the
                // UnknownStateError code.
                LogUtil.Error("割込み保存処理中にエラーが発生しました。", ex);
                throw new DTPlusCameraCommonException(
                    DTPlusCameraCommonException.ExceptionCode.UnknownStateError);
            }
        }

        #endregion
        #endregion
    }
}
