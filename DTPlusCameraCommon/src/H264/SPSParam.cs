/*
 * Holds the frame sizes computed from an SPS: the macroblock-aligned size the decoder produces and
 * the smaller cropped size to display. For example, 1920×1088 is decoded and 1920×1080 is shown.
 */
namespace DTPlusCameraCommon.H264
{
    /// <summary>
    /// SPSから算出したフレームサイズ
    /// </summary>
    internal class SPSParam
    {
        /// <summary>デコード用の横幅</summary>
        public uint WidthForDecode { get; private set; }

        /// <summary>デコード用の高さ</summary>
        public uint HeightForDecode { get; private set; }

        /// <summary>表示用の横幅</summary>
        public uint WidthForView { get; private set; }

        /// <summary>表示用の高さ</summary>
        public uint HeightForView { get; private set; }

        public SPSParam(uint widthForDecode_, uint heightForDecode_, uint widthForView_, uint heightForView_)
        {
            WidthForDecode = widthForDecode_;
            HeightForDecode = heightForDecode_;
            WidthForView = widthForView_;
            HeightForView = heightForView_;
        }
    }
}
