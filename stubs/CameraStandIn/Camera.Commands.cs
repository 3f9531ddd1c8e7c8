// Stand-in for the network camera, a device these machines lack (part of the camera stand-in):
// the WIP command handlers on TCP 8888 and the settings the camera keeps. Each reply is the text
// that the library's Command class (and the screen calling it) parses; a payload that cannot be
// parsed throws, which the core answers with the failure reply of that command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CameraStandIn
{
    public partial class Camera
    {
        private static readonly DateTime StartClock = new DateTime(2000, 1, 1);
        private const string ClockFormat = "yyyy/MM/dd HH:mm:ss";

        private readonly object state = new object();
        private readonly List<string> log = new List<string>();
        private DateTime clockBase;
        private DateTime clockSetAt;

        /// <summary>Whether an SD card is in the slot; false makes the format answer SDCARD_NOT_PRESENT.</summary>
        public bool SdCardPresent { get; set; } = true;

        public string DeviceName { get; private set; }
        public string WifiSsid { get; private set; }
        public string WifiPassword { get; private set; }
        public string FixedIP { get; private set; }
        public string NtpServer { get; private set; }
        public string FrameRate { get; private set; }
        public string RecordingTime { get; private set; }
        public string Color { get; private set; }
        public byte[] CryptoKey { get; private set; }
        public int StreamingPort { get; private set; }
        public bool ErrorLedOn { get; private set; }
        public string FirmwareVersion { get; set; } = "1.0.0";
        public string CameraVersion { get; set; } = "1.0.0";

        /// <summary>The camera's clock, running from the time it was last set.</summary>
        public DateTime Clock
        {
            get { return clockBase + (DateTime.Now - clockSetAt); }
        }

        partial void RegisterCommands()
        {
            FactoryReset();
            log.Add(Clock.ToString(ClockFormat, CultureInfo.InvariantCulture) + " started");
            FailureReplies[40] = "FAIL";

            // settings: set and query
            On(0x3D, p => { DeviceName = Require(Text(p)); return "OK"; });
            On(0x36, p =>
            {
                // "psk2,<ssid>,<password>,"
                string[] f = Text(p).Split(',');
                Check(f.Length == 4 && f[0] == "psk2" && f[3] == "");
                WifiSsid = Require(f[1]);
                WifiPassword = Require(f[2]);
                return "OK";
            });
            On(0x0138, p => WifiSsid);
            On(307, p =>
            {
                string ip = Text(p);
                System.Net.IPAddress parsed;
                Check(ip == "DHCP" || (ip.Split('.').Length == 4 && System.Net.IPAddress.TryParse(ip, out parsed)));
                FixedIP = ip;
                return "OK";
            });
            On(306, p => FixedIP);
            On(303, p => { FrameRate = OneOf(Text(p), "5", "10", "15"); return "OK"; });
            On(302, p => FrameRate);
            On(305, p => { RecordingTime = OneOf(Text(p), "15", "30", "60"); return "OK"; });
            On(304, p => RecordingTime);
            On(41, p =>
            {
                // "<brightness>;<saturation>;<contrast>;0"
                string[] f = Text(p).Split(';');
                Check(f.Length == 4);
                Color = string.Join(";", f.Select(v => int.Parse(v, CultureInfo.InvariantCulture)));
                return "OK";
            });
            On(40, p => Color);
            On(309, p => { NtpServer = Require(Text(p)); return "OK"; });
            On(308, p => NtpServer);

            // clock
            On(300, p => Clock.ToString(ClockFormat, CultureInfo.InvariantCulture));
            On(310, p => Clock.ToString(ClockFormat, CultureInfo.InvariantCulture));
            On(313, p =>
            {
                SetClock(DateTime.ParseExact(Text(p), "yyyy_MM_dd_HH_mm_ss", CultureInfo.InvariantCulture));
                return "OK";
            });
            On(311, p =>
            {
                // Sync with the time server: the host clock stands in for it, nothing is sent.
                Require(NtpServer);
                SetClock(DateTime.Now);
                return "OK";
            });

            // operations
            On(0x2D, p =>
            {
                if (!SdCardPresent)
                {
                    return "SDCARD_NOT_PRESENT";
                }
                foreach (string file in Directory.GetFiles(RecordDir))
                {
                    File.Delete(file);
                }
                foreach (string dir in Directory.GetDirectories(RecordDir))
                {
                    Directory.Delete(dir, true);
                }
                return "FORMATOK";
            });
            On(320, p => "OK");
            On(0x39, p => { FactoryReset(); return "OK"; });
            On(0x48, p => { StreamingPort = 0; return "OK"; });
            On(93, p => { ErrorLedOn = true; return "OK"; });
            On(7, p => { Check(p.Length > 0); CryptoKey = p; return "OK"; });
            On(8, p => { StreamingPort = 0; return "OK"; });
            On(0x5A, p => FirmwareVersion + "," + CameraVersion);
            On(330, p => "{ \"data\": \"" + string.Join("", log.Select(l => l.Replace("/", "\\/") + "\\n")) + "\" }");

            // UDP streaming
            On(340, p =>
            {
                int port = int.Parse(Text(p), CultureInfo.InvariantCulture);
                Check(port > 0 && port < 65536);
                StreamingPort = port;
                return "OK";
            });
            On(341, p => StreamingPort > 0 ? "ON," + StreamingPort : "OFF");
            On(342, p => { Check(StreamingPort > 0); return "OK"; });
        }

        /// <summary>Registers a handler that runs under the state lock and is written to the camera's log.</summary>
        private void On(short command_, Func<byte[], string> handler_)
        {
            Handlers[command_] = p =>
            {
                lock (state)
                {
                    if (command_ != 330)
                    {
                        log.Add(string.Format("{0} command {1} ({2} bytes)",
                            Clock.ToString(ClockFormat, CultureInfo.InvariantCulture), command_, p.Length));
                        if (log.Count > 100)
                        {
                            log.RemoveAt(0);
                        }
                    }
                    return handler_(p);
                }
            };
        }

        /// <summary>Brings back the start values.</summary>
        private void FactoryReset()
        {
            DeviceName = "CAMERA";
            WifiSsid = "camera-ap";
            WifiPassword = "camera-pass";
            FixedIP = "DHCP";
            NtpServer = "pool.ntp.org";
            FrameRate = "10";
            RecordingTime = "30";
            Color = "0;0;0;0";
            CryptoKey = new byte[0];
            StreamingPort = 0;
            ErrorLedOn = false;
            SetClock(StartClock);
        }

        private void SetClock(DateTime time_)
        {
            clockBase = time_;
            clockSetAt = DateTime.Now;
        }

        private static string Text(byte[] payload_)
        {
            return Encoding.UTF8.GetString(payload_);
        }

        private static void Check(bool ok_)
        {
            if (!ok_)
            {
                throw new FormatException();
            }
        }

        private static string Require(string value_)
        {
            Check(!string.IsNullOrEmpty(value_));
            return value_;
        }

        private static string OneOf(string value_, params string[] allowed_)
        {
            Check(allowed_.Contains(value_));
            return value_;
        }
    }
}
