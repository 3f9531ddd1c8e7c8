/*
 * Event arguments for a detection notification. Each carries either a WipModule or a file-info
 * list, never both.
 */
using DTPlusCameraCommon.Data;
using System;

namespace DTPlusCameraCommon.Event
{
    /// <summary>
    /// 搭載車両を検知したときのイベント発生メッセージクラス。
    /// 他スレッドから、イベント引数で渡された値のプロパティを操作するとエラーが発生するので、
    /// UIスレッドで変化を監視する場合は、RunningEventHandlerメソッドを活用する。
    /// </summary>
    public class DetectEventArgs : EventArgs
    {
        public WipModule module { get; private set; }

        public DLFileInfoData fData { get; private set; }


        public DetectEventArgs(WipModule data_)
        {
            this.module = data_;
        }

        public DetectEventArgs(DLFileInfoData data_)
        {
            this.fData = data_;
        }

        /// <summary>
        /// Leaves both module and fData null, for notifications that carry no data.
        /// </summary>
        public DetectEventArgs()
        {
            this.fData = null;
        }

    }
}
