/*
 * Checks LogUtil's file output in a fresh temporary folder. One test checks which levels and
 * formats reach the file, and the other checks rolling and the total-size cap. Lines are written
 * asynchronously, so each test polls with WaitFor until its last line shows up before asserting.
 * The second InitAsync argument is the base file name: "roll" gives roll.log and roll.1.log. As
 * the asserts read them, the last two arguments are a total cap over the rolled files and a cap
 * per file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;
using Xunit;

namespace DTPlusCameraCommon.Tests
{
    public class LogUtilTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test logs into its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Polls up to 100 times at 50 ms, about 5 s, and returns quietly on timeout; the asserts
        /// that follow then report the failure.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
        }

        private string ReadAll()
        {
            return string.Concat(Directory.GetFiles(dir).Select(f =>
            {
                // FileShare.ReadWrite lets the file be read while the logger still holds it open
                // for writing.
                using (var sr = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return sr.ReadToEnd();
                }
            }));
        }

        [Fact]
        public void WritesLinesTheLevelLetsThrough()
        {
            AppConfig.Values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
            LogUtil.InitAsync(dir, "level", 100000, 100000);

            LogUtil.Debug("debug-line");
            LogUtil.Info("Form", "Action", "info-line");
            LogUtil.Error("error-line", new InvalidOperationException("cause"));
            using (LogUtil.BeginTimerLog("timed-work")) { }
            // The timer's end line is written last, so seeing it means the earlier lines are in
            // the file too.
            WaitFor(() => ReadAll().Contains("timed-work 終了"));

            string text = ReadAll();
            Assert.Contains("[Form][Action] info-line", text);
            Assert.Contains("error-line", text);
            Assert.Contains("InvalidOperationException: cause", text);
            Assert.DoesNotContain("debug-line", text);
            // The global config is cleared so later tests do not inherit it.
            AppConfig.Values = null;
        }

        [Fact]
        public void RollsFilesAndRemovesTheOldestPastTheTotal()
        {
            LogUtil.InitAsync(dir, "roll", 1000, 300);

            for (int i = 0; i < 40; i++)
            {
                LogUtil.Info("line " + i.ToString("D2") + new string('x', 40));
            }
            WaitFor(() => ReadAll().Contains("line 39"));

            var files = Directory.GetFiles(dir);
            Assert.Contains(Path.Combine(dir, "roll.log"), files);
            Assert.Contains(Path.Combine(dir, "roll.1.log"), files);
            Assert.All(files, f => Assert.True(new FileInfo(f).Length <= 300));
            // The current roll.log is left out; only rolled files count toward the 1000-byte
            // total.
            Assert.True(files.Where(f => f != Path.Combine(dir, "roll.log")).Sum(f => new FileInfo(f).Length) <= 1000);
            Assert.DoesNotContain("line 00", ReadAll());
        }
    }
}
