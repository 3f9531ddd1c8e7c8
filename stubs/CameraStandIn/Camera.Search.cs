// Stand-in for the network camera (see Camera.cs): answers the module search of WipService on
// UDP 8889 of its own address with its module data as JSON.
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

        partial void StartSearch()
        {
            searchSocket = new UdpClient(new IPEndPoint(System.Net.IPAddress.Parse(IPAddress), SearchPort));
            new Thread(SearchLoop) { IsBackground = true }.Start();
        }

        partial void StopSearch()
        {
            searchSocket.Close();
        }

        private void SearchLoop()
        {
            while (running)
            {
                var remote = new IPEndPoint(System.Net.IPAddress.Any, 0);
                try
                {
                    string request = Encoding.UTF8.GetString(searchSocket.Receive(ref remote));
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
