// Stand-in for the network camera, a device these machines lack. It is not the camera's firmware:
// it answers the WIP commands of the common library on TCP 8888 with the reply text that each
// Command class parses, and keeps the settings it is given. Tests start it in-process on a
// loopback address; `mono CameraStandIn.exe [ip] [recordings folder]` starts it alone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraStandIn
{
    /// <summary>
    /// One stand-in camera listening on its own address.
    /// </summary>
    public partial class Camera : IDisposable
    {
        public const int CommandPort = 8888;
        private const int HeaderSize = 7;

        /// <summary>The address the camera listens on.</summary>
        public string IPAddress { get; }

        /// <summary>The folder that holds the camera's recordings.</summary>
        public string RecordDir { get; }

        /// <summary>Command number to handler: the handler gets the payload and returns the reply text.</summary>
        protected readonly Dictionary<short, Func<byte[], string>> Handlers = new Dictionary<short, Func<byte[], string>>();

        /// <summary>Command numbers whose next requests a test wants refused.</summary>
        public readonly HashSet<short> Refused = new HashSet<short>();

        /// <summary>Command number to failure reply, for the classes that check for another text than "FAILED".</summary>
        public readonly Dictionary<short, string> FailureReplies = new Dictionary<short, string>();

        /// <summary>Every command number received, in order.</summary>
        public readonly List<short> Received = new List<short>();

        /// <summary>The address of the caller whose command is being answered (per serving thread).</summary>
        [ThreadStatic] protected static System.Net.IPAddress Caller;

        private readonly TcpListener listener;
        private volatile bool running;

        public Camera(string ip, string recordDir)
        {
            IPAddress = ip;
            RecordDir = recordDir;
            Directory.CreateDirectory(recordDir);
            listener = new TcpListener(System.Net.IPAddress.Parse(ip), CommandPort);
            RegisterCommands();
            RegisterFiles();
        }

        partial void RegisterCommands();
        partial void RegisterFiles();
        partial void StartServices();
        partial void StopServices();
        partial void StartSearch();
        partial void StopSearch();

        /// <summary>Starts listening; returns at once.</summary>
        public Camera Start()
        {
            running = true;
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() => AcceptLoop(listener, Serve)) { IsBackground = true }.Start();
            StartServices();
            StartSearch();
            return this;
        }

        public void Dispose()
        {
            running = false;
            listener.Stop();
            StopServices();
            StopSearch();
        }

        /// <summary>Serves each connection on a thread of its own until the listener stops.</summary>
        private void AcceptLoop(TcpListener listener_, Action<TcpClient> serve_)
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener_.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => serve_(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Reads one packet, answers it with header, text and a final newline, then closes.</summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    Caller = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
                    byte[] header = ReadExactly(stream, HeaderSize);
                    short command = (short)((header[0] << 8) | header[1]);
                    int length = (header[5] << 8) | header[6];
                    byte[] payload = ReadExactly(stream, length);
                    string reply = Answer(command, payload);
                    byte[] body = Encoding.UTF8.GetBytes(reply + "\n");
                    byte[] packet = new byte[HeaderSize + body.Length];
                    packet[0] = header[0];
                    packet[1] = header[1];
                    packet[5] = (byte)((body.Length >> 8) & 0xFF);
                    packet[6] = (byte)(body.Length & 0xFF);
                    Array.Copy(body, 0, packet, HeaderSize, body.Length);
                    stream.Write(packet, 0, packet.Length);
                }
                catch (IOException)
                {
                    // the caller went away
                }
            }
        }

        private string Answer(short command, byte[] payload)
        {
            Func<byte[], string> handler;
            lock (Received)
            {
                Received.Add(command);
                if (Refused.Contains(command))
                {
                    return Failure(command);
                }
            }
            if (!Handlers.TryGetValue(command, out handler))
            {
                return Failure(command);
            }
            try
            {
                return handler(payload);
            }
            catch (Exception)
            {
                return Failure(command);
            }
        }

        private string Failure(short command)
        {
            string reply;
            return FailureReplies.TryGetValue(command, out reply) ? reply : "FAILED";
        }

        protected static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new IOException("connection closed");
                }
                read += n;
            }
            return buffer;
        }

        public static void Main(string[] args)
        {
            string ip = args.Length > 0 ? args[0] : "127.0.0.1";
            string dir = args.Length > 1 ? args[1] : Path.Combine(Environment.CurrentDirectory, "recordings");
            using (new Camera(ip, dir).Start())
            {
                Console.WriteLine("Camera stand-in on {0}, recordings in {1}. Enter ends it.", ip, dir);
                Console.ReadLine();
            }
        }
    }
}
