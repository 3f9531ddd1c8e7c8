/*
 * Builds one request frame: a 7-byte header followed by the payload. The header holds the command
 * number, a status byte, a CRC field and the payload length, each multi-byte field written high
 * byte first. The constructor fills the header once, with status and CRC both zero, and copies the
 * payload bytes. GetPacket then joins header and payload into a new array each time it is called.
 * GetPayloadStr returns the string field that the constructor sets to empty.
 */
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// WillpCmd通信用のパケットクラス
    /// </summary>
    internal class WipCmdPacket
    {
        /// <summary>
        /// These are byte offsets within the header. Each high byte precedes its low byte, so
        /// fields are big-endian.
        /// </summary>
        internal static readonly int WillpCmdNumberH = 0;
        internal static readonly int WillpCmdNumberL = 1;
        internal static readonly int WillpCmdStatus = 2;
        internal static readonly int WillpCmdCrcH = 3;
        internal static readonly int WillpCmdCrcL = 4;
        internal static readonly int WillpCmdDataLenH = 5;
        internal static readonly int WillpCmdDataLenL = 6;

        internal static readonly int WillpCmdHeaderSize = 7;

        internal static readonly int WillpCmdCrcPolynom = 0x9C;
        internal static readonly int WillpCmdCrcPreset = 0xFF;
        internal static readonly int WillpCmdDataNonSignedBit = 0xBF;
        internal static readonly int WillpCmdDataNonSignedBitM = 0x40;

        /// <summary>
        /// Willpコマンドナンバー
        /// </summary>
        internal short mCommandNumber;

        /// <summary>
        /// Willpステータス
        /// </summary>
        internal byte mStatus;

        /// <summary>
        /// データペイロードのCRC
        /// </summary>
        internal short mCRC;

        /// <summary>
        /// データペイロード長
        /// </summary>
        internal int mDataLen;

        /// <summary>
        /// WillpHeader
        /// </summary>
        internal byte[] mWillpHeader;


        /// <summary>
        /// データペイロード長
        /// </summary>
        internal int mPayloadLen;

        /// <summary>
        /// データペイロード本体
        /// </summary>
        internal byte[] mWillpPayload;
        internal string mWillpPayLoadStr;

        /// <summary>
        /// 初期設定
        /// </summary>
        internal WipCmdPacket(byte[] data, short data_len, short aCommand)
        {
            mCommandNumber = aCommand;
            mStatus = 0x00;
            mCRC = 0x00;
            mDataLen = data_len;

            mWillpHeader = new byte[WillpCmdHeaderSize];
            mWillpHeader[WillpCmdNumberL] = (byte)((mCommandNumber) & (0xFF));
            // Masking with 0xFF00 before the shift keeps only bits 8–15, so a negative short's
            // sign extension does not reach the byte.
            mWillpHeader[WillpCmdNumberH] = (byte)((mCommandNumber & 0xFF00) >> 8);
            mWillpHeader[WillpCmdStatus] = mStatus;
            mWillpHeader[WillpCmdCrcL] = (byte)((mCRC) & (0xFF));
            mWillpHeader[WillpCmdCrcH] = (byte)((mCRC & 0xFF00) >> 8);
            mWillpHeader[WillpCmdDataLenL] = (byte)((mDataLen) & (0xFF));
            mWillpHeader[WillpCmdDataLenH] = (byte)((mDataLen & 0xFF00) >> 8);

            mPayloadLen = data_len;
            mWillpPayLoadStr = string.Empty;
            if (mPayloadLen > 0)
            {
                mWillpPayload = new byte[mPayloadLen];
                for (int i = 0; i < mPayloadLen; i++)
                {
                    mWillpPayload[i] = data[i];
                }
            }
        }

        /// <summary>
        /// mWillpPayLoadStr取得
        /// </summary>
        internal string GetPayloadStr()
        {
            return mWillpPayLoadStr;
        }


        /// <summary>
        /// パケット長来、ペイロード長取得
        /// </summary>
        internal int GetPacketlength()
        {
            // Counts the header plus the payload, so a 7-byte payload gives 14.
            return (mPayloadLen + WillpCmdHeaderSize);
        }

        /// <summary>
        /// コマンド配列取得
        /// </summary>
        internal byte[] GetPacket()
        {
            // Header bytes come first, followed by the payload at offset 7.
            byte[] buffer = new byte[WillpCmdHeaderSize + mPayloadLen];
            /* ヘッダ部                                                                                   */
            for (int i = 0; i < WillpCmdHeaderSize; i++)
            {
                buffer[i] = mWillpHeader[i];
            }

            /* ペイロード部                                                                               */
            for (int i = 0; i < mPayloadLen; i++)
            {
                buffer[i + WillpCmdHeaderSize] = mWillpPayload[i];
            }
            return buffer;
        }

    }
}
