using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using CameraStandIn;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Download;
using DTPlusCameraCommon.Event;
using DTPlusCameraCommon.Service;
using Xunit;
using Code = DTPlusCameraCommon.Common.Exceptions.DTPlusCameraCommonException.ExceptionCode;

namespace DTPlusCameraCommon.Tests
{
    /// <summary>Recordings on the camera: file list, download and firmware upgrade, against the camera stand-in.</summary>
    public class RecordingTests : IDisposable
    {
        private const string Ip = "127.0.0.1";
        /// <summary>
        /// Everything a test writes lives under this folder: the camera's recordings, the downloads
        /// and the firmware. Dispose removes it.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Camera camera;

        public RecordingTests()
        {
            AppConfig.Values = AppConfigValues.CreateDefaultObj(AppConfigDefines.AppName);
            camera = new Camera(Ip, Path.Combine(root, "rec")).Start();
        }

        public void Dispose()
        {
            camera.Dispose();
            Directory.Delete(root, true);
        }

        /// <summary>Puts count recordings, named as the camera names them, in the camera's folder.</summary>
        private string[] Record(int count)
        {
            // Seeding with count makes the same call produce the same bytes on every run.
            var random = new Random(count);
            return Enumerable.Range(0, count).Select(i =>
            {
                // For i = 1 this gives CAM_261202_100230.raw with 4500 bytes and a write time of
                // 2026-12-02 10:01:31. The name's minute is i + 1 while the write time's minute is
                // i, so the asserts can tell which source a time came from.
                string name = string.Format("CAM_2612{0:00}_10{0:00}30.raw", i + 1);
                byte[] data = new byte[3000 + i * 1500];
                random.NextBytes(data);
                File.WriteAllBytes(Path.Combine(camera.RecordDir, name), data);
                File.SetLastWriteTime(Path.Combine(camera.RecordDir, name), new DateTime(2026, 12, i + 1, 10, i, 31));
                return name;
            }).ToArray();
        }

        [Fact]
        public void FileListPagesAndTreatsTheFileBeingRecorded()
        {
            string[] names = Record(5);
            // With five files at two per page, listing takes three requests, which the count of
            // command 43 confirms.
            camera.PageSize = 2;
            // Marks the fifth file as the one still being recorded.
            camera.CurrentFile = names[4];

            DLFileInfoData list = FileInfoBrowser.Exec(Ip);
            // The file being recorded is left out of the download list but kept, flagged, in the
            // play list below.
            Assert.Equal(names.Take(4), list.FileInfoList.Select(f => f.fileName));
            Assert.Equal("4500", list.FileInfoList[1].fileSize);
            // Size and time come from the file on the camera, with the time formatted as
            // yyyy/MM/dd HH:mm:ss.
            Assert.Equal("2026/12/02 10:01:31", list.FileInfoList[1].timeInfo);
            Assert.Equal(3, camera.Received.Count(c => c == 43));

            SpecifiedTimePlayFileInfoData play = FileInfoBrowser.FetchStartTimePlayTargetFileInfos(Ip);
            Assert.Equal(names, play.FileInfoList.Select(f => f.fileName));
            Assert.Equal(new[] { false, false, false, false, true }, play.FileInfoList.Select(f => f.IsRecording));
            // The play start is parsed from the name (minute 05), not from the write time (minute
            // 04).
            Assert.Equal(new DateTime(2026, 12, 5, 10, 5, 30), SpecifiedTimePlayTargetInfo.CreateDateTimeFromRawName(play.FileInfoList[4].fileName));

            // the display maximum ends the list and the paging
            AppConfig.Values.DownloadFileToViewMax = "3";
            // Clearing the received log makes the next count cover only this listing.
            camera.Received.Clear();
            Assert.Equal(names.Take(3), FileInfoBrowser.Exec(Ip).FileInfoList.Select(f => f.fileName));
            // Paging stops once three files are in hand: two pages of two, cut to three names.
            Assert.Equal(2, camera.Received.Count(c => c == 43));
        }

        [Fact]
        public void DownloadWritesEachFileWhole()
        {
            Record(3);
            string dir = Path.Combine(root, "dl", "0011223344AA");
            List<DLFileInfo> files = FileInfoBrowser.Exec(Ip).FileInfoList;
            // The three files total 3000 + 4500 + 6000 = 13500 bytes, which should fit on the temp
            // drive, while long.MaxValue never can.
            Assert.True(Downloader.IsValidFreeSpaceOnDisk(files.Sum(f => long.Parse(f.fileSize)), Path.GetPathRoot(root)));
            Assert.False(Downloader.IsValidFreeSpaceOnDisk(long.MaxValue, Path.GetPathRoot(root)));

            foreach (DLFileInfo file in files)
            {
                var progress = new List<int>();
                // The cancel callback returns false, so each download runs to the end, reporting
                // progress through progress.Add.
                Downloader.Status status = new Downloader().StartDownload(
                    dir, file.fileName, Ip, "8080", long.Parse(file.fileSize), progress.Add, () => false);
                Assert.Equal(Downloader.Status.Completed, status);
                // A byte-for-byte compare with the camera's copy shows the file arrived whole.
                Assert.Equal(File.ReadAllBytes(Path.Combine(camera.RecordDir, file.fileName)), File.ReadAllBytes(Path.Combine(dir, file.fileName)));
                // The last reported progress is 99, not 100.
                Assert.Equal(99, progress.Last());
            }
        }

        [Fact]
        public void DownloadCancelledDroppedOrOutsideTheFolderFails()
        {
            string[] names = Record(2);
            string dir = Path.Combine(root, "dl");
            // A cancel callback that returns true ends the download with Cancel.
            Assert.Equal(Downloader.Status.Cancel, new Downloader().StartDownload(dir, names[0], Ip, "8080", 3000, p => { }, () => true));
            // The camera drops the connection after 2000 of the 4500 bytes, and the downloader
            // reports this as Timeout.
            camera.DropAfter = 2000;
            Assert.Equal(Downloader.Status.Timeout, new Downloader().StartDownload(dir, names[1], Ip, "8080", 4500, p => { }, () => false));

            // A name that climbs out of the download folder with "../" throws DownloadAbend. The
            // next line checks that nothing was written beside the folder in root.
            CameraCommandTests.AssertCode(Code.DownloadAbend, () => new Downloader().StartDownload(dir, "../" + names[0], Ip, "8080", 3000, p => { }, () => false));
            Assert.False(File.Exists(Path.Combine(root, names[0])));
        }

        /// <summary>Makes the search answer from the stand-in select 127.0.0.1 as the interface in use.</summary>
        private static void SearchLoopback()
        {
            WipModuleManager.Init();
            new WipService().ScanUni(Ip);
            Assert.Equal(Ip, WipService.OnUseNetWorkInterface.IPAddress);
        }

        private string Firmware(int size_)
        {
            byte[] data = new byte[size_];
            // Seeding with the size keeps the firmware bytes the same across runs.
            new Random(size_).NextBytes(data);
            string path = Path.Combine(root, "firmware.bin");
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Runs an upgrade on a thread of its own, as the progress window does. A fresh thread also keeps
        /// Mono's Socket.SendFile from looping for ever on a thread whose errno was left at EINTR.
        /// </summary>
        private static void OnWorker(Action action_)
        {
            // The worker's exception is captured here and rethrown on the test thread after Join.
            Exception error = null;
            var worker = new Thread(() =>
            {
                try
                {
                    action_();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }) { IsBackground = true };
            GC.Collect();
            worker.Start();
            // Waits at most 30 s, so a hung upgrade fails the test instead of blocking the run.
            Assert.True(worker.Join(30000), "upgrade did not end");
            if (error != null)
            {
                // ExceptionDispatchInfo rethrows the original exception with its stack, so
                // AssertCode and Assert.Throws see its real type and code.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        [Fact]
        public void UpgradeSendsTheFirmwareAndFailuresThrow()
        {
            SearchLoopback();
            string firmware = Firmware(40000);
            OnWorker(() => UpgradeExecuter.Exec(Ip, firmware, p => { }));
            // The firmware the camera received must equal the file exactly.
            Assert.Equal(File.ReadAllBytes(firmware), camera.Firmware);

            // Refusing command 0x3F makes the start of the upgrade fail.
            camera.Refused.Add(0x3F);
            CameraCommandTests.AssertCode(Code.UpgradeStartError, () => OnWorker(() => UpgradeExecuter.Exec(Ip, firmware, p => { })));
            camera.Refused.Clear();
            // the camera closes the connection, or reports a failure
            camera.Refused.Add(0x42);
            CameraCommandTests.AssertCode(Code.UpgradeSendFileError, () => OnWorker(() => UpgradeExecuter.Exec(Ip, firmware, p => { })));
            // A failure reply of "NG" to 0x42 also yields UpgradeSendFileError.
            camera.FailureReplies[0x42] = "NG";
            CameraCommandTests.AssertCode(Code.UpgradeSendFileError, () => OnWorker(() => UpgradeExecuter.Exec(Ip, firmware, p => { })));
        }

        [Fact]
        public void CameraUpgradeSendsTheFirmwareAndFailuresThrow()
        {
            string firmware = Firmware(30000);
            var progress = new List<int>();
            // With the last two arguments at 10 and 5, progress rises from 10 in steps of 5 and is
            // reported four times: 15, 20, 25, 30.
            OnWorker(() => CameraUpgradeExecuter.Exec(Ip, firmware, progress.Add, 10, 5));
            Assert.Equal(File.ReadAllBytes(firmware), camera.Firmware);
            Assert.Equal(new[] { 15, 20, 25, 30 }, progress);

            // Each refused command maps to one error code: 0x0B to the start, 0x0D to sending and
            // 0x0E to the reboot. Refused is cleared between cases so only one command fails at a
            // time.
            camera.Refused.Add(0x0B);
            CameraCommandTests.AssertCode(Code.CameraUpgradeStartError, () => OnWorker(() => CameraUpgradeExecuter.Exec(Ip, firmware, p => { }, 0, 1)));
            camera.Refused.Clear();
            camera.Refused.Add(0x0D);
            CameraCommandTests.AssertCode(Code.CameraUpgradeSendFileError, () => OnWorker(() => CameraUpgradeExecuter.Exec(Ip, firmware, p => { }, 0, 1)));
            camera.Refused.Clear();
            camera.Refused.Add(0x0E);
            CameraCommandTests.AssertCode(Code.CameraUpgradeRebootError, () => OnWorker(() => CameraUpgradeExecuter.Exec(Ip, firmware, p => { }, 0, 1)));
        }

        /// <summary>A camera that takes the start of an upgrade, and the camera firmware's rewrite, but never connects back.</summary>
        private class SilentCamera : Camera
        {
            public SilentCamera(string ip_, string dir_) : base(ip_, dir_)
            {
                // Both commands answer "OK", so the upgrade gets past the start and the reboot
                // request and then waits for a connection that never comes.
                Handlers[0x3F] = Handlers[0x0E] = p => "OK";
            }
        }

        [Fact]
        public void UpgradeTimesOutWhenTheCameraNeverConnectsBack()
        {
            // A separate loopback address keeps this camera apart from the one on 127.0.0.1.
            const string silentIp = "127.0.0.4";
            SearchLoopback();
            string firmware = Firmware(20000);
            // The timeouts are static, so they are cut to 1.5 s here and set back to 120000 in
            // finally for the other tests.
            UpgradeExecuter.timeOutMillisec = CameraUpgradeExecuter.timeOutMillisec = 1500;
            try
            {
                using (new SilentCamera(silentIp, Path.Combine(root, "silent")).Start())
                {
                    // Both executers report the long wait as a SocketException with TimedOut.
                    Assert.Equal(SocketError.TimedOut, Assert.Throws<SocketException>(() => OnWorker(() => UpgradeExecuter.Exec(silentIp, firmware, p => { }))).SocketErrorCode);
                    Assert.Equal(SocketError.TimedOut, Assert.Throws<SocketException>(() => OnWorker(() => CameraUpgradeExecuter.Exec(silentIp, firmware, p => { }, 0, 1))).SocketErrorCode);
                }
            }
            finally
            {
                UpgradeExecuter.timeOutMillisec = CameraUpgradeExecuter.timeOutMillisec = 120000;
            }

            // progress raised while no screen has subscribed is dropped
            UpgradeEventControl.UIThreadDispatcher = Dispatcher.CurrentDispatcher;
            // The test passes as long as this call returns without throwing.
            UpgradeEventControl.NotifyEventFirmwareUpgradeProgress(this, new UpgradeEventArgs(UpgradeEventArgs.UpgradeEventStatus.UpgradeProgress, 10, null));
        }
    }
}
