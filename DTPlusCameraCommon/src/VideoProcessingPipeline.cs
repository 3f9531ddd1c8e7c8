/*
 * Converts one RAW recording into an MP4 file or a bare H.264 stream by running ffmpeg through
 * FFMpegCore. Execute reads the start time from the file name and asks VideoStreamer.FetchPlayTime
 * for the play time, so that ffmpeg's progress can be turned into a percentage. SetOutputOptions
 * builds the output arguments from the three flag properties, so those flags must be set before
 * Execute is called. The calling thread blocks while ffmpeg runs and checks the cancel callback
 * every 100 ms. A cancelled run returns quietly and a failed run throws, and in both cases any
 * partial output file is deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.VideoStream;
using FFMpegCore;

namespace DTPlusCameraCommon
{
    /// <summary>
    /// 録画データ(RAWファイル、H.264ストリーム)の変換処理。変換はffmpeg(FFMpegCore経由)で行う。
    /// </summary>
    public class VideoProcessingPipeline
    {
        #region プロパティ

        /// <summary>RAWファイルをMP4コンテナに格納するか。falseの場合はH.264ストリームのまま出力する。</summary>
        public bool RawToMp4Enabled { get; set; }

        /// <summary>各フレームにファイル名の開始時刻から数えた日時を描画するか。</summary>
        public bool DrawDateTimeEnabled { get; set; }

        /// <summary>設定のビットレート(PictureBitrate)で再エンコードするか。</summary>
        public bool ConvertBitrateEnabled { get; set; }

        #endregion

        #region 処理

        /// <summary>
        /// RAWファイルを変換して出力する。
        /// キャンセル時・失敗時は出力ファイルを残さない。
        /// </summary>
        /// <param name="rawPath_">RAWファイルのパス</param>
        /// <param name="mp4Path_">出力ファイルのパス</param>
        /// <param name="progress_">進捗(0～100)の通知先</param>
        /// <param name="isCanceling_">キャンセル中かどうか</param>
        public void Execute(string rawPath_, string mp4Path_, Action<int> progress_, Func<bool> isCanceling_)
        {
            LogUtil.Info(string.Format("MP4変換処理実行。：{0}", rawPath_));
            DateTime startTime;
            try
            {
                // If the name cannot be parsed, the method throws UnknownFileNameFormatError
                // before it reports progress or touches the output path.
                startTime = SpecifiedTimePlayTargetInfo.CreateDateTimeFromRawName(Path.GetFileName(rawPath_));
            }
            catch (Exception ex)
            {
                LogUtil.Error(string.Format("ファイル名から開始時刻を取得できません。：{0}", rawPath_), ex);
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.UnknownFileNameFormatError);
            }

            progress_(0);
            bool succeeded = false;
            var errors = new List<string>();
            try
            {
                // GetFullPath makes sure a bare output name such as "out.mp4" still gives a real
                // parent directory, because GetDirectoryName would otherwise return an empty
                // string.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(mp4Path_)));
                // FFMpegCore uses this total duration to turn the time ffmpeg has processed into a
                // percentage.
                TimeSpan playTime = VideoStreamer.FetchPlayTime(rawPath_);
                var processor = FFMpegArguments
                    .FromFileInput(rawPath_)
                    .OutputToFile(mp4Path_, true, options => SetOutputOptions(options, startTime))
                    .NotifyOnError(line => errors.Add(line))
                    .NotifyOnProgress(percent =>
                    {
                        // The value is clamped and then truncated, so 103.7 is reported as 100 and
                        // 42.9 as 42. Nothing is reported once cancelling has started.
                        if (!isCanceling_()) progress_((int)Math.Max(0, Math.Min(100, percent)));
                    }, playTime);

                using (var cts = new CancellationTokenSource())
                {
                    // Passing false means a failed ffmpeg run does not throw here. It gives a
                    // false result instead, which is handled below.
                    var task = processor.CancellableThrough(cts.Token).ProcessAsynchronously(false);
                    // The cancel callback is checked every 100 ms, and cancellation is requested
                    // only the first time it returns true.
                    while (!task.Wait(100))
                    {
                        if (isCanceling_() && !cts.IsCancellationRequested) cts.Cancel();
                    }
                    succeeded = task.Result;
                }
            }
            catch (Exception ex)
            {
                // Errors from creating the directory, from ffprobe or from ffmpeg are only logged
                // here. Because succeeded stays false, the output is deleted below and the method
                // throws afterwards, unless cancelling.
                LogUtil.Error("MP4変換処理でエラーが発生しました。", ex);
            }
            finally
            {
                // キャンセル・失敗時は途中までの出力ファイルを削除する
                if ((!succeeded || isCanceling_()) && File.Exists(mp4Path_))
                {
                    // The isCanceling_ check above means output is deleted even after a successful
                    // run if cancelling began in the meantime.
                    File.Delete(mp4Path_);
                }
            }

            // Cancellation is checked before success, so a cancelled run never throws, even if
            // ffmpeg failed.
            if (isCanceling_())
            {
                LogUtil.Info("MP4変換処理を中断します。");
                return;
            }
            if (!succeeded)
            {
                // The errors list holds the ffmpeg error-output lines gathered through
                // NotifyOnError.
                LogUtil.Error(string.Format("MP4変換処理に失敗しました。：{0}", string.Join("\n", errors)));
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.Unknown);
            }
            LogUtil.Info("MP4変換処理完了。");
        }

        /// <summary>
        /// 出力オプション(コンテナ、日時描画、ビットレート)を設定する。どちらの変換もなければストリームをそのままコピーする。
        /// </summary>
        private void SetOutputOptions(FFMpegArgumentOptions options_, DateTime startTime_)
        {
            options_.ForceFormat(RawToMp4Enabled ? "mp4" : "h264");
            if (!DrawDateTimeEnabled && !ConvertBitrateEnabled)
            {
                // With both flags off, the streams are copied without re-encoding, so only the
                // container changes.
                options_.WithCopyCodec();
                return;
            }

            // Drawing the date or changing the bitrate both require re-encoding with libx264.
            options_.WithVideoCodec("libx264");
            if (DrawDateTimeEnabled)
            {
                // 再生時間(pts)にファイル名の開始時刻(UTCとして扱ったエポック秒)を足して描画する。フォントはfontconfigの既定
                long epoch = (long)(startTime_ - new DateTime(1970, 1, 1)).TotalSeconds;
                // The doubled braces are escapes for string.Format, and the backslashes before
                // colons escape them for ffmpeg's filter parser. Example: a start of 2000/01/01
                // 00:00:00 gives an epoch of 946684800, so a frame at pts 5 s shows 2000/01/01
                // 00:00:05. gmtime applies no local time offset.
                options_.WithCustomArgument(string.Format(
                    "-vf \"drawtext=text='%{{pts\\:gmtime\\:{0}\\:%Y/%m/%d %T}}':x=8:y=8:fontcolor=white:box=1:boxcolor=black@0.5\"", epoch));
            }
            if (ConvertBitrateEnabled)
            {
                // int.Parse throws if the setting is not a whole number. ffmpeg reads a bare
                // number given to -b:v as bits per second.
                options_.WithCustomArgument("-b:v " + int.Parse(AppConfig.Values.PictureBitrate));
            }
        }

        #endregion
    }
}
