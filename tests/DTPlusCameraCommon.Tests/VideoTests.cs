/*
 * Runs VideoProcessingPipeline on a short H.264 stream made by the ffmpeg command line, which must
 * be on the PATH. The results are inspected with FFProbe and with ffmpeg itself. The pipeline's
 * three flags turn on MP4 wrapping, drawing the date and converting the bitrate. The tests check
 * duration, format, bitrate, progress reports and the changed date corner, and they check that
 * cancelling or bad input leaves no output. Each test instance owns a temporary folder and a
 * default config, and Dispose removes both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.VideoStream;
using FFMpegCore;
using Xunit;

namespace DTPlusCameraCommon.Tests
{
    public class VideoTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public VideoTests()
        {
            Directory.CreateDirectory(dir);
            AppConfig.Values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
        }

        public void Dispose()
        {
            AppConfig.Values = null;
            Directory.Delete(dir, true);
        }

        /// <summary>A 2 s, 10 fps baseline H.264 stream (20 frames) as the camera records it.</summary>
        private string MakeRaw(string name)
        {
            string path = Path.Combine(dir, name);
            // testsrc draws a 160x120 pattern at 10 fps for 2 s, and -f h264 writes a bare stream
            // without a container.
            var p = Process.Start(new ProcessStartInfo("ffmpeg",
                "-v error -f lavfi -i testsrc=duration=2:size=160x120:rate=10 -pix_fmt yuv420p -c:v libx264 -profile:v baseline -f h264 \"" + path + "\"")
            { UseShellExecute = false });
            p.WaitForExit();
            // A non-zero exit means ffmpeg failed, so the test stops here.
            Assert.Equal(0, p.ExitCode);
            return path;
        }

        private static VideoProcessingPipeline Pipeline(bool mp4, bool date, bool bitrate)
        {
            return new VideoProcessingPipeline { RawToMp4Enabled = mp4, DrawDateTimeEnabled = date, ConvertBitrateEnabled = bitrate };
        }

        /// <summary>The first frame's top-left corner, where the date is drawn, as gray bytes.</summary>
        private static byte[] DateCorner(string video)
        {
            // crop=100:16:8:8 takes a 100 x 16 area at x 8, y 8, and gray output gives one byte
            // per pixel, 1600 bytes in all.
            var p = Process.Start(new ProcessStartInfo("ffmpeg",
                "-v error -i \"" + video + "\" -frames:v 1 -vf crop=100:16:8:8 -f rawvideo -pix_fmt gray -")
            { UseShellExecute = false, RedirectStandardOutput = true });
            var bytes = new MemoryStream();
            // Standard output is read to the end before WaitForExit, so a full pipe cannot stall
            // ffmpeg.
            p.StandardOutput.BaseStream.CopyTo(bytes);
            p.WaitForExit();
            return bytes.ToArray();
        }

        [Fact]
        public void ConvertsRawToMp4OfTheSameLength()
        {
            // The name holds the recording's start, 2026-12-13 18:44:00, which IsContainTime reads
            // below. A name without it is rejected in the next test.
            string raw = MakeRaw("REC_261213_184400.raw");
            AppConfig.Values.PictureBitrate = "10000"; // well below the copied stream (about 33 kbit/s)

            // The out folder does not exist yet, so Execute must create it.
            var copied = Path.Combine(dir, "out", "copy.mp4");
            var reports = new List<int>();
            Pipeline(true, false, false).Execute(raw, copied, reports.Add, () => false);
            var analysis = FFProbe.Analyse(copied);
            Assert.Contains("mp4", analysis.Format.FormatName);
            Assert.Equal(TimeSpan.FromSeconds(2), analysis.Duration);
            // Progress is reported from 0 through 100.
            Assert.Equal(0, reports[0]);
            Assert.Equal(100, reports[reports.Count - 1]);

            var drawn = Path.Combine(dir, "drawn.mp4");
            Pipeline(true, true, true).Execute(raw, drawn, v => { }, () => false);
            var drawnAnalysis = FFProbe.Analyse(drawn);
            Assert.Equal(TimeSpan.FromSeconds(2), drawnAnalysis.Duration);
            // With PictureBitrate at 10000, the converted stream must come out at no more than
            // twice that.
            Assert.InRange(drawnAnalysis.PrimaryVideoStream.BitRate, 1L, 2 * 10000L);
            // A mean gray difference above 20 over the corner's 1600 pixels shows the date was
            // drawn, since copied has no date.
            Assert.True(DateCorner(copied).Zip(DateCorner(drawn), (a, b) => Math.Abs(a - b)).Average() > 20);

            var stream = Path.Combine(dir, "stream.mp4");
            Pipeline(false, true, false).Execute(raw, stream, v => { }, () => false);
            // Without RawToMp4 the output stays a bare h264 stream despite the .mp4 name.
            Assert.Equal("h264", FFProbe.Analyse(stream).Format.FormatName);
        }

        [Fact]
        public void CancelAndBadInputLeaveNoFile()
        {
            string raw = MakeRaw("REC_261213_184400.raw");
            var output = Path.Combine(dir, "cancel.mp4");
            // A cancel callback that returns true stops the run and leaves no output file.
            Pipeline(true, true, true).Execute(raw, output, v => { }, () => true);
            Assert.False(File.Exists(output));

            // record.raw carries no date in its name, so the pipeline rejects it with
            // UnknownFileNameFormatError.
            File.Copy(raw, Path.Combine(dir, "record.raw"));
            var ex = Assert.Throws<DTPlusCameraCommonException>(() =>
                Pipeline(true, false, false).Execute(Path.Combine(dir, "record.raw"), output, v => { }, () => false));
            Assert.Equal(DTPlusCameraCommonException.ExceptionCode.UnknownFileNameFormatError, ex.id);

            // A well-formed name over bytes that are not video fails with code Unknown, and no
            // partial output is kept.
            string broken = Path.Combine(dir, "REC_261213_190000.raw");
            File.WriteAllText(broken, "not a video");
            ex = Assert.Throws<DTPlusCameraCommonException>(() => Pipeline(true, false, false).Execute(broken, output, v => { }, () => false));
            Assert.Equal(DTPlusCameraCommonException.ExceptionCode.Unknown, ex.id);
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void IsContainTimeCoversFromTheNamedStartForThePlayTime()
        {
            string raw = MakeRaw("REC_261213_184400.raw");
            // The stream starts at 18:44:00 and plays for 2 s. 18:44:01 is inside, a second before
            // the start is not, and 18:44:02, the end, is not.
            Assert.True(VideoStreamer.IsContainTime(raw, new DateTime(2026, 12, 13, 18, 44, 1)));
            Assert.False(VideoStreamer.IsContainTime(raw, new DateTime(2026, 12, 13, 18, 43, 59)));
            Assert.False(VideoStreamer.IsContainTime(raw, new DateTime(2026, 12, 13, 18, 44, 2)));
        }
    }
}
