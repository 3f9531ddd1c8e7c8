/*
 * Holds SyncResult, the two-valued outcome returned by TimeSynchronizer and PcTimeSynchronizer.
 */
namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// 時刻同期クラス用のリソースクラス
    /// </summary>
    public class TimeSynchronizerConstants
    {
        #region 公開列挙型

        /// <summary>
        /// 時刻同期実行結果
        /// </summary>
        public enum SyncResult
        {
            Success,
            Error,
        }

        #endregion   

    }
}
