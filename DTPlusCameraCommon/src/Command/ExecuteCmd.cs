/*
 * Sends one command to a device over TCP port 8888 and returns the device's text reply. Both Exec
 * overloads forward to ExecCore, one with the caller's timeout and one with the 30-second default.
 * ExecCore opens a fresh connection for each call and writes a single WipCmdPacket built from the
 * payload, its length and the command number. It then gathers the reply until a chunk ends in a
 * line feed with nothing more waiting, or until the peer closes. The reply is decoded as UTF-8,
 * its leading header characters are dropped and trailing line feeds are trimmed; no state is kept
 * between calls.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.IO;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// コマンド実行を行うAPIを管理クラス
    /// </summary>
    internal class ExecuteCmd
    {
        #region メンバー変数

        /// <summary>
        /// デフォルトタイムアウト
        /// </summary>
        private static readonly int DefaultTimeout = 30 * 1000;

        /// <summary>
        /// 通信に使用するポート番号
        /// </summary>
        private static readonly int PortNumber = 8888;

        #endregion

        #region メソッド

        #region 内部メソッド

        /// <summary>
        /// コマンドを実行する。
        /// </summary>
        /// <param name="ip_">通信対象IPアドレス</param>
        /// <param name="payload_">ペイロード(APIの引数)</param>
        /// <param name="cmdNumber_">コマンド番号</param>
        /// <param name="timeout_">接続のタイムアウト</param>
        /// <returns>コマンドの実行結果</returns>
        /// <exception cref="System.Net.Sockets.SocketException">
        /// SocketErrorCodes.ConnectionRefused:IPアドレス、IPアドレスの順で整合性の取れない値が引数で設定されている
        /// SocketErrorCodes.HSTNNTFD：保持していないホスト名が使用されている
        /// </exception>
        internal static string Exec(string ip_, byte[] payload_, short cmdNumber_, int timeout_)
        {
            // WIPのコマンドは改行でコマンド終了とする
            return ExecCore(ip_, payload_, cmdNumber_, timeout_);
        }

        /// <summary>
        /// コマンドを実行する。
        /// </summary>
        /// <param name="ip_">通信対象IPアドレス</param>
        /// <param name="payload_">ペイロード(APIの引数)</param>
        /// <param name="cmdNumber_">コマンド番号</param>
        /// <returns>コマンドの実行結果</returns>
        /// <exception cref="System.Net.Sockets.SocketException">
        /// SocketErrorCodes.ConnectionRefused:IPアドレス、IPアドレスの順で整合性の取れない値が引数で設定されている
        /// SocketErrorCodes.HSTNNTFD：保持していないホスト名が使用されている
        /// </exception>
        internal static string Exec(string ip_, byte[] payload_, short cmdNumber_)
        {
            // WIPのコマンドは改行でコマンド終了とする
            return ExecCore(ip_, payload_, cmdNumber_, DefaultTimeout);
        }

        #endregion

        #region 共通処理

        /// <summary>
        /// コマンドを実行する。
        /// </summary>
        /// <param name="ip_">通信対象IPアドレス</param>
        /// <param name="payload_">ペイロード(APIの引数)</param>
        /// <param name="cmdNumber_">コマンド番号</param>
        /// <param name="timeout_">接続のタイムアウト</param>
        /// <returns>コマンドの実行結果</returns>
        /// <exception cref="System.Net.Sockets.SocketException">
        /// SocketErrorCodes.ConnectionRefused:IPアドレス、IPアドレスの順で整合性の取れない値が引数で設定されている
        /// SocketErrorCodes.HSTNNTFD：保持していないホスト名が使用されている
        /// </exception>
        private static string ExecCore(string ip_, byte[] payload_, short cmdNumber_, int timeout_)
        {
            // Declared outside the try so the finally block can close it whatever fails. It stays
            // null when the constructor itself throws, which is why the close below is guarded.
            TcpClient client = null;
            try
            {
                LogUtil.Debug(string.Format("タイムアウト：{0}, コマンド：{1}", timeout_, cmdNumber_));
                string retStr = string.Empty;

                // TcpClientの作成と接続
                client = new TcpClient(ip_, PortNumber);
                // The endpoint casts assume an IP connection; the log records which local port
                // this call was given.
                LogUtil.Debug(string.Format("({0}:{1})と接続しました({2}:{3})。",
                    ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Address,
                    ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Port,
                    ((System.Net.IPEndPoint)client.Client.LocalEndPoint).Address,
                    ((System.Net.IPEndPoint)client.Client.LocalEndPoint).Port));

                // NetworkStreamの取得
                using (NetworkStream ns = client.GetStream())
                {
                    // Both timeouts are in milliseconds and govern only reads and writes. A Read
                    // that gets no data for timeout_ ms throws IOException, which leaves through
                    // the rethrow below. The connect done by the TcpClient constructor is not
                    // bounded by timeout_.
                    ns.ReadTimeout = timeout_;
                    ns.WriteTimeout = timeout_;

                    Encoding enc = Encoding.UTF8;

                    // WIPのコマンド送信
                    WipCmdPacket cmd = new WipCmdPacket(payload_, (short)payload_.Length, cmdNumber_);
                    // The payload length is passed as a short alongside the command number; an
                    // empty payload gives a packet with no argument bytes.
                    byte[] buffer = cmd.GetPacket();
                    ns.Write(buffer, 0, buffer.Length);

                    // サーバーから送られたデータを受信する
                    using (var ms = new MemoryStream())
                    {
                        // 256 bytes is only the size of each Read; replies of any length are
                        // appended to ms across iterations.
                        byte[] resBytes = new byte[256];
                        int resSize = 0;
                        // The loop continues while the socket still has buffered bytes or the
                        // chunk just read did not end with 0x0A (line feed). Example: a 300-byte
                        // reply ending in a line feed is read as 256 bytes, whose last byte is not
                        // a line feed, so the loop runs again. It then reads 44 bytes, which end
                        // in a line feed with nothing pending, so it stops.
                        do
                        {
                            // データの一部を受信する
                            resSize = ns.Read(resBytes, 0, resBytes.Length);
                            //Readが0を返した時はサーバーが切断したと判断
                            if (resSize == 0)
                            {
                                // Read returns 0 only when the peer has closed. Breaking here
                                // keeps the loop condition from reading resBytes[-1].
                                LogUtil.Debug("切断しました。");
                                break;
                            }
                            // 受信したデータを蓄積する
                            ms.Write(resBytes, 0, resSize);
                            // 応答が終了するまで繰り返す
                        } while (ns.DataAvailable || (0x0A != resBytes[resSize - 1]));

                        // 受信したデータを文字列に変換
                        string resMsg = enc.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                        // WIPのヘッダをカットする。ヘッダに満たない応答は空の応答とする。
                        resMsg = resMsg.Length < WipCmdPacket.WillpCmdHeaderSize ? string.Empty : resMsg.Substring(WipCmdPacket.WillpCmdHeaderSize);

                        // The logged text has had its header characters removed but may still end
                        // in line feeds. Header removal counts decoded characters, not bytes, so a
                        // reply shorter than WillpCmdHeaderSize characters becomes an empty
                        // string.
                        LogUtil.Debug(string.Format("[受信データ] ----> {0}", resMsg));

                        // 末尾の文字列を除いて戻り値とする。
                        retStr = resMsg.TrimEnd('\n');
                    }
                }
                return retStr;
            }
            catch (Exception)
            {
                // Rethrows unchanged so callers see the original SocketException or IOException
                // with its stack; the finally block still closes the client.
                throw;
            }
            finally
            {
                //TcpClientを閉じる
                if (null != client)
                {
                    // The NetworkStream was already disposed by its using block; closing the
                    // client releases the socket.
                    client.Close();
                }
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ExecuteCmd() { }

        #endregion

        #endregion
    }
}
