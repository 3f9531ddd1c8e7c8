/*
 * Event arguments for one decoded video frame: a Bitmap to draw, plus a status telling subscribers
 * whether it is a normal frame, an error or a dropped frame.
 */
using DTPlusCameraCommon.Common.Exceptions;
using System;
using System.Drawing;

namespace DTPlusCameraCommon.Event
{
    /// <summary>
    /// ビデオ受信時のイベント時に渡される引数
    /// </summary>
    public class H264EventArgs : EventArgs
    {
        /// <summary>通知種別</summary>
        public enum NotifycationType
        {
            /// <summary>通常処理</summary>
            Normal = 0x0,
            /// <summary>エラー発生</summary>
            Error = 0x1,
            /// <summary>データ受信中であるが、映像データの処理が追いつかないため破棄した</summary>
            DataNotRead = 0x2,
        }

        /// <summary>描画データ</summary>
        public Bitmap jpegData { get; set; }

        /// <summary>映像データの状態</summary>
        public NotifycationType type { get; set; }

        /// <summary>
        /// Leaves jpegData null and type at its default, Normal.
        /// </summary>
        internal H264EventArgs()
        {
            jpegData = null;
        }

        internal H264EventArgs(Bitmap data_, NotifycationType type_)
        {
            jpegData = data_;
            type = type_;
        }


    }
}
