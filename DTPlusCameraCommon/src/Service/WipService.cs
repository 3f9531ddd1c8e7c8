/*
 * Finds camera modules over UDP. Each search sends an M-SEARCH datagram to port 8889 at the target
 * addresses, then collects JSON replies until ReceiveTimeout elapses and parses each into a
 * WipModule. StartScanProcess broadcasts on every up, non-loopback IPv4 interface and raises a
 * connect event for each reply. ScanUni unicasts to one IP, keeps the first reply from it and
 * updates the module list. StopService sets a flag and closes every in-flight client, so running
 * searches end early and later ones return empty. The constructor runs the first broadcast search
 * synchronously, blocking for about ReceiveTimeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Data;
using DTPlusCameraCommon.Event;
using Newtonsoft.Json.Linq;

namespace DTPlusCameraCommon.Service
{
    /// <summary>
    /// カメラモジュール検索サービス。
    /// UDPで検索要求（M-SEARCH）を送り、カメラが返すモジュール情報（JSON）を受信する。
    /// </summary>
    public class WipService
    {
        #region メンバー変数

        /// <summary>
        /// カメラが検索要求を待ち受けるポート番号
        /// </summary>
        private static readonly int SearchPort = 8889;

        /// <summary>
        /// 検索要求の文字列
        /// </summary>
        private static readonly string SearchMessage = "M-SEARCH";

        /// <summary>
        /// 応答の待ち時間（ms）
        /// </summary>
        internal static int ReceiveTimeout { get; set; } = 3000;

        /// <summary>
        /// 応答を受信したネットワークインタフェース
        /// </summary>
        public static NetWorkInterface OnUseNetWorkInterface { get; private set; }

        /// <summary>
        /// 直近の検索で応答したモジュール
        /// </summary>
        internal List<WipModule> FoundModules { get; private set; }

        /// <summary>
        /// Volatile, so a receive loop on another thread sees StopService's flag without a lock. It
        /// is never reset, so stopping is permanent for this instance.
        /// </summary>
        private volatile bool isStopped;
        /// <summary>
        /// Clients of searches in progress. Access is guarded by locking the list itself, so
        /// StopService can close them from another thread.
        /// </summary>
        private readonly List<UdpClient> activeClients = new List<UdpClient>();

        #endregion

        /// <summary>
        /// 使用するネットワークインタフェースの情報
        /// </summary>
        public class NetWorkInterface
        {
            public string IPAddress { get; set; }
        }

        /// <summary>
        /// サービスを生成し、初回の検索を行う。
        /// </summary>
        public WipService()
        {
            StartScanProcess();
        }

        #region 外部からのアクセス向け

        /// <summary>
        /// ネットワーク上のカメラを検索し、応答ごとに接続通知を発行する。
        /// </summary>
        public void StartScanProcess()
        {
            LogUtil.Info("M-SEARCH実行。");
            // With a null filter, replies from any host are kept, and the wait lasts the whole
            // timeout even after replies arrive.
            FoundModules = Search(FetchBroadcastAddresses(), null);
            // Events are raised only after the search finishes, in reply order. FoundModules is
            // replaced, not merged, on every scan.
            foreach (var module in FoundModules)
            {
                EventControl.NotifyEventConnectModules(this, new DetectEventArgs(module));
            }
            LogUtil.Info("M-SEARCH完了。");
        }

        /// <summary>
        /// 指定IPのカメラに検索要求を送り、応答でモジュール情報を更新する。
        /// </summary>
        /// <param name="ip_">対象IPアドレス</param>
        /// <exception cref="TimeoutException">応答が無い場合</exception>
        public void ScanUni(string ip_)
        {
            LogUtil.Info(string.Format("ステータス更新対象機器:{0}", ip_));
            // Passing ip_ as the filter skips replies from other hosts and makes Search stop at
            // the first reply from ip_.
            var module = Search(new List<string> { ip_ }, ip_).FirstOrDefault();
            if (module == null)
            {
                // An empty result also comes from a malformed reply, or from a stopped service
                // whose Search returns at once. Both are reported as this timeout.
                throw new TimeoutException(string.Format("機器からの応答がありません。:{0}", ip_));
            }
            WipModuleManager.UpdateList(module);
        }

        /// <summary>
        /// 受信を停止する。停止後は検索要求を送らない。
        /// </summary>
        public void StopService()
        {
            LogUtil.Info("M-SEARCHサービス停止。");
            // Setting the flag makes later Search calls return empty and ends receive loops at
            // their next check.
            isStopped = true;
            lock (activeClients)
            {
                // Closing a client makes its pending Receive throw, which ends that search with
                // the replies gathered so far.
                activeClients.ForEach(client => client.Close());
            }
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// 検索要求を送り、待ち時間内の応答をモジュールにして返す。
        /// </summary>
        /// <param name="targets_">送信先アドレス</param>
        /// <param name="onlyFrom_">この送信元の応答だけを受け取る（null の場合はすべて）</param>
        private List<WipModule> Search(List<string> targets_, string onlyFrom_)
        {
            var modules = new List<WipModule>();
            if (isStopped)
            {
                return modules;
            }
            // Binding to port 0 takes an ephemeral port, so replies return to this client's own
            // port and concurrent searches get separate sockets.
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            {
                lock (activeClients)
                {
                    activeClients.Add(client);
                }
                try
                {
                    client.EnableBroadcast = true;
                    byte[] request = Encoding.UTF8.GetBytes(SearchMessage);
                    foreach (var target in targets_)
                    {
                        // EnableBroadcast above is needed for the broadcast targets.
                        // IPAddress.Parse throws on a malformed target; the exception propagates
                        // after the finally block unregisters the client.
                        client.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(target), SearchPort));
                    }

                    // One deadline covers the whole search, and each Receive gets the time still
                    // left. For example, 3000 ms total with 1200 ms elapsed leaves 1800.
                    DateTime limit = DateTime.Now.AddMilliseconds(ReceiveTimeout);
                    while (!isStopped)
                    {
                        int remain = (int)(limit - DateTime.Now).TotalMilliseconds;
                        // The cast truncates, so under 1 ms left counts as 0 and ends the loop.
                        // This also keeps ReceiveTimeout from being set to 0, which on a socket
                        // means wait forever.
                        if (remain <= 0)
                        {
                            break;
                        }
                        client.Client.ReceiveTimeout = remain;
                        var remote = new IPEndPoint(IPAddress.Any, 0);
                        byte[] response;
                        try
                        {
                            response = client.Receive(ref remote);
                        }
                        catch (SocketException)
                        {
                            // A receive timeout, or any other socket error, surfaces here and ends
                            // the search with what was collected.
                            break;
                        }
                        // The check compares text, so onlyFrom_ must match the form
                        // IPAddress.ToString produces.
                        if (onlyFrom_ != null && remote.Address.ToString() != onlyFrom_)
                        {
                            continue;
                        }
                        try
                        {
                            // A reply that fails to parse is logged and skipped.
                            // OnUseNetWorkInterface is updated only after a successful parse.
                            modules.Add(ParseModule(Encoding.UTF8.GetString(response)));
                            UpdateNetWorkInterface(remote.Address);
                        }
                        catch (Exception e)
                        {
                            LogUtil.Error(string.Format("不正な検索応答を受信しました。:{0}", remote), e);
                        }
                        // A filtered search ends at the first reply from its target, even one that
                        // failed to parse.
                        if (onlyFrom_ != null)
                        {
                            break;
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    // StopService で閉じられた
                }
                finally
                {
                    lock (activeClients)
                    {
                        activeClients.Remove(client);
                    }
                }
            }
            return modules;
        }

        /// <summary>
        /// 検索応答（JSON）をモジュールに変換する。
        /// </summary>
        private static WipModule ParseModule(string response_)
        {
            // JObject.Parse throws on invalid JSON. A missing or non-numeric rssi throws on the
            // int cast, while missing string fields become null.
            var json = JObject.Parse(response_);
            return new WipModule(
                (string)json["ip"],
                (string)json["mac"],
                (int)json["rssi"],
                (string)json["name"],
                (string)json["version"],
                (string)json["cameraVersion"],
                (string)json["status"],
                (string)json["networkStatus"]);
        }

        /// <summary>
        /// 応答元へ送信する際に使われる本機のアドレスを記録する。
        /// </summary>
        private static void UpdateNetWorkInterface(IPAddress remote_)
        {
            // Connecting a UDP socket sends nothing. It only makes the OS pick a route, so
            // LocalEndPoint then holds the local address used to reach remote_.
            using (var probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                probe.Connect(remote_, SearchPort);
                // The property is static and shared by all instances, so the route of the last
                // valid reply wins.
                OnUseNetWorkInterface = new NetWorkInterface { IPAddress = ((IPEndPoint)probe.LocalEndPoint).Address.ToString() };
            }
        }

        /// <summary>
        /// 稼働中のIPv4インタフェースのブロードキャストアドレスを返す。
        /// </summary>
        private static List<string> FetchBroadcastAddresses()
        {
            var addresses = new List<string>();
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Interfaces that are not up, and loopback, are skipped.
                if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                foreach (var address in nic.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses that have a mask are used.
                    if (address.Address.AddressFamily != AddressFamily.InterNetwork || address.IPv4Mask == null)
                    {
                        continue;
                    }
                    byte[] ip = address.Address.GetAddressBytes();
                    byte[] mask = address.IPv4Mask.GetAddressBytes();
                    for (int i = 0; i < ip.Length; i++)
                    {
                        // Sets every host bit. An address byte of 23 under mask byte 0 becomes 23
                        // | 255 = 255, while a byte under mask byte 255 stays unchanged.
                        ip[i] = (byte)(ip[i] | ~mask[i]);
                    }
                    // Each address adds one target, so an interface with several IPv4 addresses is
                    // searched on each subnet. Duplicates are not removed.
                    addresses.Add(new IPAddress(ip).ToString());
                }
            }
            return addresses;
        }

        #endregion
    }
}
