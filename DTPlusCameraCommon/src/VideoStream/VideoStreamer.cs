/*
 * Works out when a RAW recording starts, taken from its file name, and how long it lasts, taken as
 * the sum of the packet durations that ffprobe reports.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DTPlusCameraCommon.Data;
using FFMpegCore;

namespace DTPlusCameraCommon.VideoStream
{
    /// <summary>
    /// 録画データ(RAWファイル、H.264ストリーム)の再生に関する処理。
    /// </summary>
    public class VideoStreamer
    {
        #region 処理

        /// <summary>
        /// 録画データが指定日時を含むか判定する。
        /// 録画はファイル名の時刻に始まり、映像の再生時間だけ続く。
        /// </summary>
        /// <param name="rawPath_">RAWファイルのパス</param>
        /// <param name="time_">指定日時</param>
        /// <returns>含む場合はtrue</returns>
        public static bool IsContainTime(string rawPath_, DateTime time_)
        {
            DateTime startTime = SpecifiedTimePlayTargetInfo.CreateDateTimeFromRawName(Path.GetFileName(rawPath_));
            // The interval is half-open. For a start of 10:00:00 and 30 s of play, 10:00:29.9 is
            // contained but 10:00:30 is not.
            return startTime <= time_ && time_ < startTime + FetchPlayTime(rawPath_);
        }

        /// <summary>
        /// RAWファイルの再生時間(各フレームの表示時間の合計)を取得する。
        /// フレームレートはストリームのSPS(VUIのタイミング情報)からffprobeが求めたもの。
        /// </summary>
        /// <param name="rawPath_">RAWファイルのパス</param>
        /// <returns>再生時間</returns>
        internal static TimeSpan FetchPlayTime(string rawPath_)
        {
            var packets = FFProbe.GetPackets(rawPath_).Packets;
            // Each call runs ffprobe over the whole file. A file with no packets gives zero, which
            // makes IsContainTime false for every time.
            return TimeSpan.FromTicks(packets.Sum(packet => TimeSpan.Parse(packet.DurationTime, CultureInfo.InvariantCulture).Ticks));
        }

        #endregion
    }
}
