// Stand-in for the network camera (see Camera.cs), recordings and firmware part. Not the camera's
// firmware: it lists the files of RecordDir for command 43 in the text FileInfoBrowser parses,
// serves them over HTTP on port 8080, and takes a firmware upgrade by connecting back to the
// caller on port 9999 in the exchange UpgradeExecuter / CameraUpgradeExecuter expect.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraStandIn
{
    public partial class Camera
    {
        public const int DownloadPort = 8080;
        public const int UpgradePort = 9999;

        /// <summary>Files per page of the file listing.</summary>
        public int PageSize = 50;

        /// <summary>The file being recorded, named as curr_file in the listing ("" for none).</summary>
        public string CurrentFile = string.Empty;

        /// <summary>When 0 or more, the HTTP server drops the connection after this many bytes of a file.</summary>
        public long DropAfter = -1;

        /// <summary>The last firmware received whole.</summary>
        public byte[] Firmware { get; private set; }

        private TcpListener httpListener;
        private volatile bool cameraFirmwareReady;

        partial void RegisterFiles()
        {
            Handlers[43] = ListFiles;
            // DTLink firmware: 0x3F start, callback 0x40 send request, 0x42 result
            Handlers[0x3F] = p => StartUpgrade(p, 0x40, 0x42);
            // camera firmware: 0x0B start, callback 0x0C send request, 0x0D received, 0x0E apply, callback 0x16 done
            Handlers[0x0B] = p => StartUpgrade(p, 0x0C, 0x0D);
            Handlers[0x0E] = p => ApplyCameraFirmware();
        }

        /// <summary>Answers "start-total" with the page of files from start on.</summary>
        private string ListFiles(byte[] payload_)
        {
            int start = int.Parse(Encoding.UTF8.GetString(payload_).Split('-')[0], CultureInfo.InvariantCulture);
            FileInfo[] files = new DirectoryInfo(RecordDir).GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).ToArray();
            FileInfo[] page = files.Skip(start).Take(PageSize).ToArray();
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "{{\"total_files\": {0}, \"curr_file\": \"{1}\", \"num_file\": \"{2}-{3}\", \"files\": {{",
                files.Length, CurrentFile, start, start + page.Length - 1);
            for (int i = 0; i < page.Length; i++)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}\"{1}\": [\"{2}\", {3}, \"{4}\"]", i == 0 ? "" : ", ", start + i,
                    page[i].Name, page[i].Length, page[i].LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture).Replace("/", "\\/"));
            }
            return sb.Append("}}").ToString();
        }

        #region firmware upgrade

        /// <summary>Accepts the announced size, then connects back to the caller for the file.</summary>
        private string StartUpgrade(byte[] payload_, short sendCmd_, short resultCmd_)
        {
            long size = long.Parse(Encoding.UTF8.GetString(payload_), CultureInfo.InvariantCulture);
            IPAddress caller = Caller;
            cameraFirmwareReady = false;
            new Thread(() => ReceiveFirmware(caller, size, sendCmd_, resultCmd_)) { IsBackground = true }.Start();
            return "OK";
        }

        private void ReceiveFirmware(IPAddress caller_, long size_, short sendCmd_, short resultCmd_)
        {
            try
            {
                ReceiveFirmwareCore(caller_, size_, sendCmd_, resultCmd_);
            }
            catch (Exception)
            {
                // the caller went away
            }
        }

        private void ReceiveFirmwareCore(IPAddress caller_, long size_, short sendCmd_, short resultCmd_)
        {
            using (var client = new TcpClient())
            {
                client.Connect(caller_, UpgradePort);
                client.ReceiveTimeout = 10000;
                Socket socket = client.Client;
                socket.Send(Packet(sendCmd_, ""));
                byte[] data = null;
                try
                {
                    data = ReadExactly(client.GetStream(), (int)size_);
                    // more bytes than announced
                    if (socket.Poll(200000, SelectMode.SelectRead) && socket.Available > 0)
                    {
                        data = null;
                    }
                }
                catch (IOException)
                {
                    // fewer bytes than announced
                }
                bool ok = data != null;
                string failure;
                lock (Received)
                {
                    ok = ok && !Refused.Contains(resultCmd_);
                    FailureReplies.TryGetValue(resultCmd_, out failure);
                }
                if (ok)
                {
                    Firmware = data;
                }
                if (resultCmd_ == 0x42)
                {
                    // a refused result closes the connection, unless a test gave the camera a failure reply
                    string result = ok ? "OK" : data == null ? "NG" : failure;
                    if (result != null)
                    {
                        socket.Send(Packet(resultCmd_, result));
                    }
                }
                else if (ok)
                {
                    cameraFirmwareReady = true;
                    socket.Send(Packet(resultCmd_, "OK"));
                }
                // a camera upgrade that failed ends by closing the connection
            }
        }

        /// <summary>Rewrites the image of a camera firmware received whole, then reports completion on a new connection.</summary>
        private string ApplyCameraFirmware()
        {
            if (!cameraFirmwareReady)
            {
                return "FAILED";
            }
            cameraFirmwareReady = false;
            IPAddress caller = Caller;
            new Thread(() =>
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(caller, UpgradePort);
                        client.Client.Send(Packet(0x16, "OK"));
                    }
                }
                catch (Exception)
                {
                    // the caller went away
                }
            }) { IsBackground = true }.Start();
            return "OK";
        }

        private static byte[] Packet(short command_, string text_)
        {
            byte[] body = Encoding.ASCII.GetBytes(text_);
            byte[] packet = new byte[HeaderSize + body.Length];
            packet[0] = (byte)(command_ >> 8);
            packet[1] = (byte)command_;
            packet[5] = (byte)(body.Length >> 8);
            packet[6] = (byte)body.Length;
            Array.Copy(body, 0, packet, HeaderSize, body.Length);
            return packet;
        }

        #endregion

        #region HTTP 8080

        partial void StartServices()
        {
            httpListener = new TcpListener(System.Net.IPAddress.Parse(IPAddress), DownloadPort);
            httpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            httpListener.Start();
            new Thread(() => AcceptLoop(httpListener, ServeFile)) { IsBackground = true }.Start();
        }

        partial void StopServices()
        {
            httpListener?.Stop();
        }

        /// <summary>Answers "GET /name" with the file of that name in RecordDir.</summary>
        private void ServeFile(TcpClient client_)
        {
            using (client_)
            using (var stream = client_.GetStream())
            {
                try
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? string.Empty;
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    string[] parts = requestLine.Split(' ');
                    string name = parts.Length > 1 ? Path.GetFileName(Uri.UnescapeDataString(parts[1].TrimStart('/'))) : string.Empty;
                    string path = Path.Combine(RecordDir, name);
                    if (name.Length == 0 || !File.Exists(path))
                    {
                        byte[] notFound = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(notFound, 0, notFound.Length);
                        return;
                    }
                    byte[] data = File.ReadAllBytes(path);
                    byte[] head = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture,
                        "HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: {0}\r\nConnection: close\r\n\r\n", data.Length));
                    stream.Write(head, 0, head.Length);
                    if (DropAfter >= 0 && DropAfter < data.Length)
                    {
                        stream.Write(data, 0, (int)DropAfter);
                        stream.Flush();
                        Thread.Sleep(100);
                        // reset, not an orderly close
                        client_.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, 0));
                        client_.Client.Close();
                        return;
                    }
                    stream.Write(data, 0, data.Length);
                }
                catch (Exception)
                {
                    // the caller went away
                }
            }
        }

        #endregion
    }
}
