/*
 * Drives a camera firmware upgrade in which the camera connects back to this machine. A TCP
 * listener on port 9999 is opened first, then the start command is sent, and the accepted
 * connection carries the camera's requests. Each packet's command byte selects the step: send the
 * file, apply the image and wait for a new connection, or finish. When each step arrives once,
 * progress_ is called four times, each adding unitPrg_; basePrg_ 10 and unitPrg_ 5 report 15, 20,
 * 25 and 30. Both sockets are disposed on every exit, and failures are logged and rethrown.
 */
using System;
using DTPlusCameraCommon.Common.Log;
using System.Net;
using System.Net.Sockets;
using DTPlusCameraCommon.Common.Exceptions;
using System.Text;

namespace DTPlusCameraCommon.Command
{
    public static class CameraUpgradeExecuter
    {
        private static readonly int recvPort = 9999;
        /// <summary>
        /// In milliseconds (120000 is two minutes); used for the listener's socket timeouts, each
        /// accepted connection and each AcceptWithin wait. Being internal and not readonly, it can
        /// be changed within the assembly before a run.
        /// </summary>
        internal static int timeOutMillisec = 120000;

        public static void Exec(
            string ip_, string firmware_, Action<int> progress_, int basePrg_, int unitPrg_)
        {
            LogUtil.Info("カメラファームウェアアップグレード処理開始。");

            // 進捗率を初期化
            int prg = basePrg_;

            // バインドを開始
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, recvPort);
            Socket listenerSoc = null;
            Socket sender = null;

            try
            {
                listenerSoc = 
                    new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                listenerSoc.SendTimeout = timeOutMillisec;
                listenerSoc.ReceiveTimeout = timeOutMillisec;
                listenerSoc.Bind(endPoint);
                // Listening starts before the start command is sent, so a connection the camera
                // makes right after that command finds the port open.
                listenerSoc.Listen(10);

                // カメラアップグレード開始コマンド送信
                CameraUpgradeStarter.Exec(ip_, firmware_);

                // カメラアップグレード開始コマンド送信完了で進捗を加算する
                prg = prg + unitPrg_;
                progress_(prg);

                // The first connection accepted is used, whatever its source address. The
                // timeouts above do not bound Accept, so the wait is bounded here.
                sender = UpgradeExecuter.AcceptWithin(listenerSoc, timeOutMillisec);
                LogUtil.Info(string.Format(@"Bind Client:{0}",(sender.RemoteEndPoint as IPEndPoint).Address.ToString()));
                sender.SendTimeout = timeOutMillisec;
                sender.ReceiveTimeout = timeOutMillisec;
                bool isSendData = true;

                while (isSendData)
                {
                    byte[] buffer = new Byte[256];
                    // What one Receive returns, at most 256 bytes, is handled as one whole packet;
                    // a timeout raises a SocketException that ends in the catch below.
                    int amountReceivedDataSize = sender.Receive(buffer);
                    // Zero bytes means the camera closed its side before the upgrade finished.
                    if (amountReceivedDataSize == 0)
                    {
                        throw new DTPlusCameraCommonException(
                            DTPlusCameraCommonException.ExceptionCode.CameraUpgradeSendFileError);
                    }

                    var data = Encoding.UTF8.GetString(buffer);
                    // Keeps only the part after the header, up to the received length, so the
                    // unused zero bytes of the 256-byte buffer are dropped; the text is only
                    // logged.
                    data = data.Substring(
                        WipCmdPacket.WillpCmdHeaderSize, amountReceivedDataSize - WipCmdPacket.WillpCmdHeaderSize);
                    // The command code is the buffer's second byte, widened to short to match the
                    // constants.
                    short recvCmd = buffer[1];
                    LogUtil.Info(string.Format(@"受信データ:{0} - {1}", data, recvCmd));

                    switch (recvCmd)
                    {
                        case Common.Constants.WipCommandConstans.SendCameraFirmwareCommand:
                            LogUtil.Info("カメラファイル送信開始。");
                            sender.SendFile(firmware_);

                            // ファイル送信が完了した時点で進捗を加算する
                            prg = prg + unitPrg_;
                            progress_(prg);
                            LogUtil.Info("カメラファイル送信完了。");
                            break;
                        case Common.Constants.WipCommandConstans.CameraFirmwareUpgradeDataSendCompCommand:
                            LogUtil.Info("カメラファイル送信完了コマンド受信。");

                            // ファイル送信完了コマンドを受け取ると、カメラプロセスを再起動するためWIP側を切断しカメラプロセス再起動を待つ

                            // カメラファームウェアアップグレード：プロセス再起動実行
                            LogUtil.Info("カメラファームウェアイメージ書換コマンド送信");
                            // The apply command goes out through ExecuteCmd while this connection
                            // is still open; only after it reports OK is the connection dropped
                            // and a new one accepted.
                            CameraUpgradeProcessResetter.Exec(ip_);

                            sender.Dispose();

                            // 再度待つ
                            sender = UpgradeExecuter.AcceptWithin(listenerSoc, timeOutMillisec);
                            LogUtil.Info(string.Format(@"Bind Client:{0}", (sender.RemoteEndPoint as IPEndPoint).Address.ToString()));
                            sender.SendTimeout = timeOutMillisec;
                            sender.ReceiveTimeout = timeOutMillisec;

                            // ファーム送信完了　＝＞　イメージ書き換え開始として進捗を加算する
                            prg = prg + unitPrg_;
                            progress_(prg);
                            break;
                        case Common.Constants.WipCommandConstans.CompCameraFirmwareUpgradeCommand:
                            // カメラ側の 書き換えが完了したことを受信。この時点でカメラは再起動されているので送受信を終了。
                            LogUtil.Info("カメラファイル書換完了コマンド受信。");
                            sender.Shutdown(SocketShutdown.Both);

                            isSendData = false;

                            // カメラ側の処理が完了したとして進捗を加算する
                            prg = prg + unitPrg_;
                            progress_(prg);
                            break;
                        default:
                            // Any other command code aborts the upgrade.
                            throw new DTPlusCameraCommonException(
                                DTPlusCameraCommonException.ExceptionCode.CameraUpgradeSendFileError);
                    }
                }
            }
            catch (Exception e)
            {
                // Covers every failure above, including those from CameraUpgradeStarter and
                // CameraUpgradeProcessResetter, which are rethrown after logging.
                LogUtil.Error("アップデート対象ファイルの送信中にエラーが発生しました。", e);
                throw e;
            }
            finally
            {
                if (sender != null)
                {
                    sender.Dispose();
                }
                if (listenerSoc != null)
                {
                    listenerSoc.Dispose();
                }
            }
        }
    }
}
