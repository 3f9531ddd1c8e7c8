/*
 * Sets the device clock to this PC's local time by sending Sync_SetRTC with the time as UTF-8 text
 * and the 30-second default timeout. A reply containing "OK" returns Success; any other reply
 * returns Error instead of throwing. Connection and read exceptions from ExecuteCmd still
 * propagate.
 */
using System;
using System.Text;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// PC時刻とのカメラ時刻の同期クラス
    /// </summary>
    public class PcTimeSynchronizer
    {
        #region 公開メソッド

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">対象IP</param>
        public static TimeSynchronizerConstants.SyncResult Exec(string ip_)
        {
            LogUtil.Info("PCの時刻との同期処理実行。");
            LogUtil.Info(string.Format("PCの時刻との同期処理対象{0}", ip_));
            string retStr = string.Empty;

            // 現在PCの時刻を取得
            string tempTime = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
            LogUtil.Info(string.Format("同期するPCの時刻 : {0}", tempTime));
            // The format yields 19 characters, all fields zero-padded and separated by
            // underscores, taken from DateTime.Now, which is local time.
            byte[] payload = Encoding.UTF8.GetBytes(tempTime);

            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.Sync_SetRTC);
            LogUtil.Debug(string.Format("PCの時刻との同期処理実行結果:{0}", retStr));

            if (retStr.Contains("OK"))
            {
                LogUtil.Info("PCの時刻との同期処理完了。");
                return TimeSynchronizerConstants.SyncResult.Success;
            }
            else
            {
                LogUtil.Error("PCの時刻との同期処理エラー。");
                return TimeSynchronizerConstants.SyncResult.Error;
            }

        }
        #endregion
    }
}
