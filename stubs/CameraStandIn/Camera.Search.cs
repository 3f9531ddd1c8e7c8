// Stand-in for the network camera (see Camera.cs): answers the module search of WipService on
// UDP 8889 of its own address, and the broadcast search on UDP 8889 of any address, with its module
// data as JSON sent from its own address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace CameraStandIn
{
    public partial class Camera
    {
        public const int SearchPort = 8889;

        /// <summary>MAC address, made from the last byte of the camera's address so two cameras differ.</summary>
        public string Mac => "00:11:22:33:44:" + System.Net.IPAddress.Parse(IPAddress).GetAddressBytes()[3].ToString("X2");

        /// <summary>Signal strength, status code (1-9) and network status code (0 Ethernet, 1 Wi-Fi) a test may set.</summary>
        public int Rssi { get; set; } = -40;
        public int Status { get; set; } = 8;
        public int NetworkStatus { get; set; } = 1;

        private UdpClient searchSocket;
        private UdpClient broadcastSocket;

        partial void StartSearch()
        {
            searchSocket = Bind(System.Net.IPAddress.Parse(IPAddress));
            broadcastSocket = Bind(System.Net.IPAddress.Any);
            new Thread(() => SearchLoop(searchSocket)) { IsBackground = true }.Start();
            new Thread(() => SearchLoop(broadcastSocket)) { IsBackground = true }.Start();
        }

        partial void StopSearch()
        {
            searchSocket.Close();
            broadcastSocket.Close();
        }

        /// <summary>Binds UDP 8889 shared with the other stand-ins; a unicast still goes to the socket of its own address.</summary>
        private static UdpClient Bind(System.Net.IPAddress address)
        {
            var socket = new UdpClient();
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(address, SearchPort));
            return socket;
        }

        /// <summary>Answers each search received on the given socket through the own-address socket.</summary>
        private void SearchLoop(UdpClient receiver)
        {
            while (running)
            {
                var remote = new IPEndPoint(System.Net.IPAddress.Any, 0);
                try
                {
                    string request = Encoding.UTF8.GetString(receiver.Receive(ref remote));
                    if (request != "M-SEARCH")
                    {
                        continue;
                    }
                    var answer = new JObject
                    {
                        ["ip"] = IPAddress,
                        ["mac"] = Mac,
                        ["rssi"] = Rssi,
                        ["name"] = DeviceName,
                        ["version"] = FirmwareVersion,
                        ["cameraVersion"] = CameraVersion,
                        ["status"] = Status.ToString(),
                        ["networkStatus"] = NetworkStatus.ToString(),
                    };
                    byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                    searchSocket.Send(bytes, bytes.Length, remote);
                }
                catch (Exception)
                {
                    if (!running)
                    {
                        return;
                    }
                }
            }
        }
    }
}
