using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using CameraStandIn;
using DTPlusCameraCommon.Command;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Crypto;
using Xunit;
using Code = DTPlusCameraCommon.Common.Exceptions.DTPlusCameraCommonException.ExceptionCode;

namespace DTPlusCameraCommon.Tests
{
    /// <summary>
    /// The camera commands against the camera stand-in on 127.0.0.1 (a fresh camera per test).
    /// </summary>
    public class CameraCommandTests : IDisposable
    {
        private const string Ip = "127.0.0.1";
        /// <summary>
        /// No camera listens on this address, so a connection to it is refused and raises a
        /// SocketException.
        /// </summary>
        private const string Nobody = "127.0.0.3";
        /// <summary>
        /// The Camera constructor creates this folder as its recordings folder. Dispose deletes it
        /// again.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly Camera camera;

        public CameraCommandTests()
        {
            // A fresh camera per test means that Refused, FailureReplies and all stored settings
            // start empty or at their defaults.
            camera = new Camera(Ip, dir).Start();
        }

        public void Dispose()
        {
            // The camera is stopped before its folder is deleted.
            camera.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>Makes the camera answer the command with the given text (its failure reply if null).</summary>
        private void Refuse(short command_, string reply_ = null)
        {
            // Refused entries are never removed during a test, so every later request for that
            // command number fails. The camera answers with the text set here, or with "FAILED"
            // when none is set.
            if (reply_ != null)
            {
                camera.FailureReplies[command_] = reply_;
            }
            camera.Refused.Add(command_);
        }

        internal static void AssertCode(Code code_, Action action_)
        {
            // The test passes only if a DTPlusCameraCommonException is thrown and its id matches
            // the expected code.
            Assert.Equal(code_, Assert.Throws<DTPlusCameraCommonException>(action_).id);
        }

        private static void AssertNear(DateTime expected_, string text_)
        {
            // Camera times use the format "yyyy/MM/dd HH:mm:ss". A difference of up to 5 seconds
            // either way is allowed for the round trip.
            DateTime actual = DateTime.ParseExact(text_, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((actual - expected_).TotalSeconds, -5, 5);
        }

        [Fact]
        public void FormatStopRecordingAndFactoryReset()
        {
            // After a file and a subfolder are added and the frame rate is set to 5, formatting
            // must empty the folder completely, and the factory reset must bring the frame rate
            // back to "10".
            File.WriteAllText(Path.Combine(dir, "rec.h264"), "x");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            FrameRateSetupExecuter.Exec(Ip, "5");

            Assert.Equal(SDCardFormatter.FormatResult.Success, SDCardFormatter.Exec(Ip));
            Assert.Empty(Directory.GetFileSystemEntries(dir));
            StopRecordingExecutor.Exec(Ip);
            FactoryResetExecuter.Exec(Ip);
            Assert.Equal("10", FrameRateQuery.Exec(Ip));
        }

        [Fact]
        public void OperationErrorPaths()
        {
            // With no SD card reported, formatting fails before any format command is refused.
            camera.SdCardPresent = false;
            AssertCode(Code.SDCardNotExistError, () => SDCardFormatter.Exec(Ip));
            Refuse(0x2D);
            AssertCode(Code.SDCardFormatError, () => SDCardFormatter.Exec(Ip));
            // only an exact "OK" stops the recording
            Refuse(320, "OK?");
            AssertCode(Code.StopRecordingError, () => StopRecordingExecutor.Exec(Ip));
            // An empty failure reply still counts as a failure for the factory reset.
            Refuse(0x39, "");
            AssertCode(Code.FactoryResetError, () => FactoryResetExecuter.Exec(Ip));

            // a refused connection passes through the commands, and StopRecordingExecutor rethrows it from its own catch
            Assert.Throws<SocketException>(() => SDCardFormatter.Exec(Nobody));
            // The same refused connection escapes from both calls instead of becoming an error
            // code.
            Assert.Throws<SocketException>(() => StopRecordingExecutor.Exec(Nobody));
        }

        [Fact]
        public void DeviceTimeFollowsPcAndNtpSync()
        {
            AssertNear(new DateTime(2000, 1, 1), TimeQuery.Exec(Ip));
            Assert.Equal(TimeSynchronizerConstants.SyncResult.Success, PcTimeSynchronizer.Exec(Ip));
            AssertNear(DateTime.Now, TimeQuery.Exec(Ip));
            AssertNear(DateTime.Now, RTCTimeQuery.Exec(Ip));

            NTPSetupExecuter.Exec(Ip, "ntp.example.test");
            Assert.Equal("ntp.example.test", NTPSetupQuery.Exec(Ip));

            // The factory reset sets the RTC back to 2000/01/01. After that, the NTP sync is
            // expected to bring the device time close to the PC's time again.
            FactoryResetExecuter.Exec(Ip);
            AssertNear(new DateTime(2000, 1, 1), RTCTimeQuery.Exec(Ip));
            Assert.Equal(TimeSynchronizerConstants.SyncResult.Success, TimeSynchronizer.Exec(Ip));
            AssertNear(DateTime.Now, TimeQuery.Exec(Ip));
        }

        [Fact]
        public void DeviceTimeErrorPaths()
        {
            Refuse(313);
            // A refused command makes the sync return Error instead of throwing.
            Assert.Equal(TimeSynchronizerConstants.SyncResult.Error, PcTimeSynchronizer.Exec(Ip));
            Refuse(311, "");
            Assert.Equal(TimeSynchronizerConstants.SyncResult.Error, TimeSynchronizer.Exec(Ip));
            // a refused connection is a result for the NTP sync
            Assert.Equal(TimeSynchronizerConstants.SyncResult.Error, TimeSynchronizer.Exec(Nobody));

            // An empty server name is rejected with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => NTPSetupExecuter.Exec(Ip, ""));
            Refuse(308);
            Assert.Throws<InvalidOperationException>(() => NTPSetupQuery.Exec(Ip));
            // With 308 still refused but its failure reply now empty, the query returns "" without
            // throwing. So "FAILED" makes it throw, but an empty text does not.
            camera.FailureReplies[308] = "";
            Assert.Equal("", NTPSetupQuery.Exec(Ip));
        }

        [Fact]
        public void FixedIPRoundTrip()
        {
            // A new camera reports "DHCP" until a fixed IP address is set.
            Assert.Equal("DHCP", FixedIPQuery.Exec(Ip));
            ChangeFixedIPExecuter.Exec(Ip, "127.0.0.50");
            Assert.Equal("127.0.0.50", FixedIPQuery.Exec(Ip));

            // An address with only three parts is rejected with RliotError.
            AssertCode(Code.RliotError, () => ChangeFixedIPExecuter.Exec(Ip, "127.0.0"));
            Refuse(306);
            Assert.Throws<InvalidOperationException>(() => FixedIPQuery.Exec(Ip));
        }

        [Fact]
        public void DeviceLogComesBackAsLines()
        {
            FrameRateSetupExecuter.Exec(Ip, "15");

            string text = LogMessageGetter.Exec(Ip);

            Assert.Contains("2000/01/01", text);
            // The frame rate setup just sent the payload "15", which is 2 bytes, so the log must
            // hold a line for command 303 with that size, ending in CRLF.
            Assert.Contains(" command 303 (2 bytes)\r\n", text);
            Assert.EndsWith("\r\n", text);
            // The log text is expected with no backslash escapes and no quotes left in it.
            Assert.DoesNotContain("\\", text);
            Assert.DoesNotContain("\"", text);

            // an empty reply is returned empty, the caller treats it as failure
            Refuse(330, "");
            Assert.Equal("", LogMessageGetter.Exec(Ip));
        }

        [Fact]
        public void WifiAndDeviceNameAreKept()
        {
            // the password is kept encrypted in the settings and decrypted before it is sent
            string stored = CryptoUtil.EncToBase64("secret_pass-1");
            Assert.NotEqual("secret_pass-1", stored);

            WifiSetupExecuter.Exec(Ip, "office_ap", CryptoUtil.DecFromBase64(stored));
            Assert.Equal("office_ap", WifiSetupQuery.Exec(Ip));
            // The camera must receive the plain password, not the stored Base64 text.
            Assert.Equal("secret_pass-1", camera.WifiPassword);

            DeviceNameSetupExecuter.Exec(Ip, "cam-01");
            Assert.Equal("cam-01", camera.DeviceName);
        }

        [Fact]
        public void WifiAndDeviceNameErrorPaths()
        {
            // a comma in the SSID shifts the fields of the payload
            AssertCode(Code.WifiSettingError, () => WifiSetupExecuter.Exec(Ip, "a,b", "password1"));
            // When command 0x0138 is refused, the Wi-Fi query throws InvalidOperationException.
            Refuse(0x0138);
            Assert.Throws<InvalidOperationException>(() => WifiSetupQuery.Exec(Ip));

            // An empty name fails with the same code as a refused command.
            AssertCode(Code.DeviceNameSettingError, () => DeviceNameSetupExecuter.Exec(Ip, ""));
            Refuse(0x3D, "");
            AssertCode(Code.DeviceNameSettingError, () => DeviceNameSetupExecuter.Exec(Ip, "cam-02"));
        }

        [Fact]
        public void FrameRateAndRecordingTimeRoundTrip()
        {
            RecordingTimeSetupExecuter.Exec(Ip, "60");
            FrameRateSetupExecuter.Exec(Ip, "5");
            Assert.Equal("60", RecordingTimeQuery.Exec(Ip));
            Assert.Equal("5", FrameRateQuery.Exec(Ip));

            // A frame rate of "7" is rejected. Refusing 305 makes the recording time setup fail.
            AssertCode(Code.FrameRateSettingError, () => FrameRateSetupExecuter.Exec(Ip, "7"));
            Refuse(305);
            AssertCode(Code.RecordingTimeSettingError, () => RecordingTimeSetupExecuter.Exec(Ip, "15"));
        }

        [Fact]
        public void ColourRoundTrip()
        {
            CameraColorSetupExecuter.Exec(Ip, "10", "-20", "30");

            // The colour query answers with values separated by ';', and the first three must be
            // the values that were set.
            string[] values = CameraColorQuery.Exec(Ip).Split(';');
            Assert.Equal(new[] { "10", "-20", "30" }, new[] { values[0], values[1], values[2] });

            // A value that is not a number is rejected with CameraColorSettingError.
            AssertCode(Code.CameraColorSettingError, () => CameraColorSetupExecuter.Exec(Ip, "x", "0", "0"));
            // the colour screen treats "FAIL" as a failed query
            Refuse(40);
            Assert.Equal("FAIL", CameraColorQuery.Exec(Ip));
        }

        [Fact]
        public void CallsWithNoScreen()
        {
            string key = Path.Combine(dir, "aes.dat");
            // The key file holds raw bytes. The camera must receive exactly these four bytes,
            // including 250.
            File.WriteAllBytes(key, new byte[] { 1, 2, 3, 250 });

            RebootExecuter.Exec(Ip);
            ErrorLEDLightExecuter.Exec(Ip);
            Assert.True(camera.ErrorLedOn);
            ChangeCryptoExecuter.Exec(Ip, key);
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, camera.CryptoKey);
            Assert.Equal("1.0.0,1.0.0", VersionInfoGetter.Exec(Ip));

            // The stream started on port 50000 must be reported as "ON,50000". After Disconnecter
            // it must be reported as "OFF".
            UDPStreamingStarter.Exec(Ip, "50000");
            Assert.Equal("ON,50000", UDPStreamingQuery.Exec(Ip));
            UDPStreamingExtender.Exec(Ip);
            Disconnecter.Exec(Ip);
            Assert.Equal("OFF", UDPStreamingQuery.Exec(Ip));
            // a stream that is not running cannot be extended
            AssertCode(Code.UdpStreamingExtendError, () => UDPStreamingExtender.Exec(Ip));
        }

        [Fact]
        public void CallsWithNoScreenErrorPaths()
        {
            string empty = Path.Combine(dir, "empty.dat");
            File.WriteAllBytes(empty, new byte[0]);

            // A key file of zero bytes is rejected with AESSettingsError.
            AssertCode(Code.AESSettingsError, () => ChangeCryptoExecuter.Exec(Ip, empty));
            // A port that is not a number fails the streaming start.
            AssertCode(Code.UdpStreamingStartError, () => UDPStreamingStarter.Exec(Ip, "port"));
            Refuse(0x48);
            AssertCode(Code.RebootError, () => RebootExecuter.Exec(Ip));
            Refuse(93, "");
            AssertCode(Code.ErrorLEDLightError, () => ErrorLEDLightExecuter.Exec(Ip));
            Refuse(8);
            AssertCode(Code.NetworkDiscconectError, () => Disconnecter.Exec(Ip));
        }
    }
}
