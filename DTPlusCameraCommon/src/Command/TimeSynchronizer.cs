/*
 * Asks the device to synchronise its clock via RealTimeClockSync, using an empty payload and a
 * 3-second timeout, and reports the outcome as a SyncResult. A SocketException, such as a refused
 * connection, is logged and turned into Error, as is any reply without "OK". Other exceptions,
 * including an IOException from a read timeout, still propagate to the caller.
 */
using System;
using System.Net.Sockets;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// 時刻同期クラス
    /// </summary>
    public class TimeSynchronizer
    {
        /// <summary>
        /// タイムアウト
        /// </summary>
        /// 連続して起動した際にcmdのタイムアウトが発生
        /// のためタイムアウト延長
        private static readonly int Timeout = 3 * 1000;

        #region 外部からのアクセス向け

        /// <summary>
        /// 時刻同期実行
        /// </summary>
        /// <param name="ip_">時刻同期対象IP</param>
        public static TimeSynchronizerConstants.SyncResult Exec(string ip_)
        {
            LogUtil.Info("時刻同期実行。");
            LogUtil.Info(string.Format("時刻同期対象:{0}", ip_));
            string retStr = string.Empty;

            byte[] payload = new byte[0];

            try
            {
                retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.RealTimeClockSync, Timeout);

            }
            catch (SocketException sex)
            {
                LogUtil.Error("時刻同期コマンド実行中にエラーが発生しました。", sex);
                return TimeSynchronizerConstants.SyncResult.Error;
            }

            // Reached only after a reply arrived; the substring test means "OK" anywhere in it
            // counts as success.
            LogUtil.Info(string.Format("時刻同期実行結果:{0}", retStr));
            // 時刻同期成功時
            if (retStr.Contains("OK"))
            {
                LogUtil.Info("時刻同期完了。");
                return TimeSynchronizerConstants.SyncResult.Success;
            }
            else
            {
                LogUtil.Error("時刻同期エラー。");
                return TimeSynchronizerConstants.SyncResult.Error;
            }
        }
        #endregion
    }
}
