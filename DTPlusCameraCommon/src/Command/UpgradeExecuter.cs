/*
 * Pushes a firmware file to a camera over TCP. It listens on port 9999 at the selected network
 * interface's address, asks the camera through UpgradeStarter to begin the upgrade, then waits for
 * the camera to connect back. On that connection it reads command frames, sends the whole file
 * when the camera asks for it, and stops once the camera reports completion with "OK". The
 * listener is bound before UpgradeStarter.Exec runs so that the camera's connection back has
 * something to reach, and both sockets are disposed whether the upgrade succeeds or fails.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Service;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DTPlusCameraCommon.Command
{
    public static class UpgradeExecuter
    {
        private static readonly int recvPort = 9999;
        /// <summary>
        /// Internal and writable. It is used as the send and receive timeout on both sockets and as
        /// the wait for the camera's connection.
        /// </summary>
        internal static int timeOutMillisec = 120000; //120s

        public static void Exec(string ip_, string firmware_, Action<int> progress_)
        {
            LogUtil.Info("ファームウェエアアップグレード処理開始。");

            // An interface must be selected before calling, because its IPAddress string becomes
            // the local listening address.
            if (WipService.OnUseNetWorkInterface == null)
            {
                LogUtil.Error("使用するNICが未選択。");
                throw new InvalidOperationException("使用するNICが選択されていないため、エラーとする。");
            }

            var localEndPoint = new IPEndPoint(IPAddress.Parse(WipService.OnUseNetWorkInterface.IPAddress), recvPort);
            Socket listenSocket = null;
            Socket sendFileSocket = null;
            try
            {
                listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listenSocket.SendTimeout = timeOutMillisec;
                listenSocket.ReceiveTimeout = timeOutMillisec;
                listenSocket.Bind(localEndPoint);
                // Only one connection is ever accepted from this backlog.
                listenSocket.Listen(10);

                UpgradeStarter.Exec(ip_, firmware_);

                // The wait for the camera's connection is bounded by the same 120 s.
                sendFileSocket = AcceptWithin(listenSocket, timeOutMillisec);
                LogUtil.Info($"Bind Client:{((IPEndPoint)sendFileSocket.RemoteEndPoint).Address.ToString()}");

                sendFileSocket.SendTimeout = timeOutMillisec;
                sendFileSocket.ReceiveTimeout = timeOutMillisec;
                var buf = new Byte[256];
                bool isLoop = true;
                while (isLoop)
                {
                    // A return of 0 means the camera closed the connection, which is treated as a
                    // failed transfer. An expired ReceiveTimeout surfaces as a SocketException
                    // instead.
                    var recvLength = sendFileSocket.Receive(buf);
                    if (recvLength <= 0)
                    {
                        throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.UpgradeSendFileError);
                    }

                    // The first 20 characters of the 256-byte buffer serve as the reply text for
                    // the "OK" check. The command is taken from the second byte alone, the low
                    // byte of the command number in WipCmdPacket's header layout.
                    var recvStr = Encoding.ASCII.GetString(buf).Substring(0, 20);
                    short recvCommand = buf[1];

                    LogUtil.Info($"受信データ:{recvStr} - {recvCommand}");

                    switch (recvCommand)
                    {
                        case Common.Constants.WipCommandConstans.SendFirmwareCommand: // send req.
                            LogUtil.Info("ファイル送信開始。");
                            // SendFile streams the entire file in one call, and the loop then
                            // waits for the camera's next frame.
                            sendFileSocket.SendFile(firmware_);
                            LogUtil.Info("ファイル送信完了。");
                            break;
                        case Common.Constants.WipCommandConstans.FirmwareUpgradeDataSendCompCommand: // file send complete.
                            LogUtil.Info("ファイル送信完了コマンド受信。");
                            if (!recvStr.Contains("OK"))
                            {
                                LogUtil.Error("ファームウェアの送信処理でエラーが発生しました。");
                                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.UpgradeSendFileError);
                            }
                            // Both directions are shut down before leaving the loop so the camera
                            // sees an orderly close before the socket is disposed.
                            sendFileSocket.Shutdown(SocketShutdown.Both);
                            isLoop = false;
                            break;
                        // Any command other than the two expected ones aborts the upgrade.
                        default:
                            throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.UpgradeSendFileError);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Error("アップデート対象ファイルの送信中にエラーが発生しました。", e);
                throw e;
            }
            finally
            {
                sendFileSocket?.Dispose();
                listenSocket?.Dispose();
            }
        }

        /// <summary>
        /// 接続を受け付ける。受信タイムアウトは Accept に効かないため、待ち時間はここで区切り、
        /// 超えた場合は SocketException(TimedOut) とする。
        /// </summary>
        internal static Socket AcceptWithin(Socket listenSocket_, int timeOutMillisec_)
        {
            // Poll takes microseconds, so 120000 ms becomes 120000000 µs. On a listening socket,
            // readability means a connection is pending, so the Accept that follows does not
            // block.
            if (!listenSocket_.Poll(timeOutMillisec_ * 1000, SelectMode.SelectRead))
            {
                throw new SocketException((int)SocketError.TimedOut);
            }
            return listenSocket_.Accept();
        }
    }
}
