/*
 * Opens a logical drive as a raw volume, reads its boot sector, and from the FAT32 fields computes
 * the first sector after the reserved area and all FAT copies, which this class treats as the root
 * directory. IsFat32 and IsTargetSDCard only inspect the cached boot sector. IsInvalidOnRDE and
 * RecoveryRDE read directory sectors through ReadSector, and RecoveryRDE writes one whole cluster
 * back through WriteSector, which locks the volume around the write. Every offset is a sector
 * number times BPBBytePerSector, so ParseBPB must have run first, as the constructor ensures.
 * Entries are 32 bytes, and a first byte of 0 marks where entries end.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Common.SDCard
{
    /// <summary>
    /// ファイルシステムのセクター操作クラス
    /// </summary>
    class FsSector
    {
        #region - Consts
        /// <summary>
        /// Access and share flags for CreateFile: the volume is opened for reading and writing
        /// while other handles may still read and write it.
        /// </summary>
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint FileSharedRead = 0x00000002;
        private const uint FileSharedWrite = 0x00000001;
        private const uint OpenExisting = 3;
        private const uint FileAttributeNormal = 128;

        /// <summary>FSCTL_ALLOW_EXTENDED_DASD_IO : 外部DASDからの書込みを可能にする</summary>
        private const uint FSCTL_ALLOW_EXTENDED_DASD_IO = 0x90083;
        /// <summary>ロックをかけるファイルシステム制御コード</summary>
        private const uint FSCTL_LOCK_VOLUME = 0x90018;
        /// <summary>ロック解除するファイルシステム制御コード</summary>
        private const uint FSCTL_UNLOCK_VOLUME = 0x9001C;

        /// <summary>RDE についての情報が格納される1つ分のデータのサイズ</summary>
        private const int EntrySize = 32;
        /// <summary>ファイルポインタの移動の起点 : ファイルの先頭</summary>
        private const uint FileBegin = 0;
        /// <summary>ファイルポインタの移動の起点 : 現在のポインタ</summary>
        private const uint FileCurrent = 1;
        /// <summary>ファイルポインタの移動の起点 : ファイルの最後</summary>
        private const uint FileEnd = 2;

        /// <summary>seekにて RDE の情報が壊れているかどうかをチェックする際に、区切りにするバイト数</summary>
        private const uint IntervalOfRDEData = 32;

        /// <summary>BPB 内のファイルシステム種別の位置</summary>
        private const int FILE_SYSTEM_TYPE_POSITION = 82;
        /// <summary>BPB 内のファイルシステム種別のバイト数</summary>
        private const int FILE_SYSTEM_TYPE_NUM_OF_BYTE = 8;
        /// <summary>BPB 内のボリュームラベルの位置</summary>
        private const int VOLUMEN_LABEL_POSITION = 71;
        /// <summary>BPB 内のボリュームラベルのバイト数</summary>
        private const int VOLUMEN_LABEL_NUM_OF_BYTE = 11;
        #endregion


        #region - vars
        /// <summary>プロパティ vals</summary>
        private string DeviceName;
        /// <summary>
        /// Raw volume handle. The FSCTL calls in WriteSector go to it directly, while reads and
        /// writes go through Fs, which wraps it.
        /// </summary>
        private SafeFileHandle Handle;
        private FileStream Fs;

        /// <summary>BPB情報の格納場所</summary>
        private byte[] BPB = new byte[512];
        /// <summary>
        /// Starts at 512 because ReadBPB reads sector 0 before ParseBPB has set the real value. The
        /// defaults of the following fields are likewise replaced by ParseBPB.
        /// </summary>
        private uint BPBBytePerSector = 512;
        private uint BPBRsvdSecCnt = 32;
        private uint BPBNumFATs = 2;
        private uint BPBFATSz32;
        private uint BPBSecPerClus = 64;
        /// <summary>
        /// A sector number, not a byte offset. Set by ParseBPB and used as the base sector by both
        /// the check and the repair.
        /// </summary>
        private uint PosStartRDE;
        #endregion


        #region - Constructor/Destructor
        /// <summary>
        /// Opens \\.\ plus the drive name, for example \\.\e:, then reads and parses sector 0 so
        /// that every later offset uses the volume's own sector size. If CreateFile fails, the
        /// FileStream constructor receives an invalid handle and throws, so no object is created.
        /// </summary>
        public FsSector(string deviceName)
        {
            // プロパティの初期化
            DeviceName = deviceName;

            // Windows API の CreateFile を使用してSDカードのディスクイメージを取得する
            Handle = FsUtil.CreateFile(@"\\.\" + DeviceName, (GenericRead | GenericWrite), (FileSharedRead | FileSharedWrite), IntPtr.Zero, OpenExisting, FileAttributeNormal, IntPtr.Zero);

            // SDカードのファイルシステム情報にアクセスできるようストリームを取得する
            Fs = new FileStream(Handle, FileAccess.ReadWrite);

            // Boot Record Paramter の読込み、解析
            ReadBPB();
            ParseBPB(BPB);
        }

        /// <summary>
        /// Deconstructor
        /// </summary>
        ~FsSector()
        {
            // プロパティストリーム破棄
            Fs?.Dispose();
        }
        #endregion


        #region - Public Methods
        /// <summary>
        /// セクターを読み込む
        /// </summary>
        /// <param name="sector">セクター</param>
        /// <param name="recvBuff">読込データ格納する配列</param>
        public void ReadSector(uint sector, byte[] recvBuff)
        {
            // Reads recvBuff.Length bytes from the byte offset sector × BPBBytePerSector. With
            // 512-byte sectors, sector 14032 starts at byte 7,184,384. Callers pass buffers of
            // whole sectors, as raw volume reads expect. Any exception is logged and replaced by
            // FsReadEror, which is the exception type FsRecoveryExecutor catches.
            try
            {
                Fs.Seek(BPBBytePerSector * sector, SeekOrigin.Begin);
                Fs.Read(recvBuff, 0, recvBuff.Length);
            }
            catch (Exception e)
            {
                LogUtil.Error("セクター読込処理中にエラーが発生しました。", e);
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.FsReadEror);
            }
        }

        /// <summary>
        /// セクター書込み
        /// </summary>
        /// <param name="sector">セクター</param>
        /// <param name="data">書込みデータ</param>
        public unsafe void WriteSector(uint sector, byte[] data)
        {
            // Lock 部から受け取る値が不要なため破棄用バッファ
            uint dummyReceiver = 0;

            // 外部DASDからの書込みを可能にする
            if (!FsUtil.DeviceIoControl(Handle, FSCTL_ALLOW_EXTENDED_DASD_IO, null, 0, null, 0, &dummyReceiver, 0))
            {
                // Reached when the driver refuses extended DASD I/O. No lock is held yet, so the
                // method just throws. The order from here is fixed: allow extended I/O, lock the
                // volume so no other handle changes it during the raw write, write, then unlock.
                LogUtil.Error("Device Control Error. : " + "FSCTL_ALLOW_EXTENDED_DASD_IO");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.FsWriteError);
            }
            // ロック
            if (!FsUtil.DeviceIoControl(Handle, FSCTL_LOCK_VOLUME, null, 0, null, 0, &dummyReceiver, 0))
            {
                // Locking failed, so there is nothing to unlock before throwing.
                LogUtil.Error("Device Control Error. : " + "FSCTL_LOCK_VOLUME");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.FsWriteError);
            }
            // 書込み実施
            try
            {
                // Uses the same offset rule as ReadSector and writes all of data starting at its
                // first byte.
                Fs.Seek(BPBBytePerSector * sector, SeekOrigin.Begin);
                Fs.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                LogUtil.Error("セクター書込み処理中にエラーが発生しました。", e);
                // ロックしたままにしないよう、解除してから例外を投げる
                FsUtil.DeviceIoControl(Handle, FSCTL_UNLOCK_VOLUME, null, 0, null, 0, &dummyReceiver, 0);
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.FsWriteError);
            }
            // ロック解除
            if (!FsUtil.DeviceIoControl(Handle, FSCTL_UNLOCK_VOLUME, null, 0, null, 0, &dummyReceiver, 0))
            {
                // Throws FsWriteError even though the data has already been written by this point.
                LogUtil.Error("Device Control Error. : " + "FSCTL_UNLOCK_VOLUME");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.FsWriteError);
            }
        }
        #endregion


        #region - Private Methods
        /// <summary>
        /// Boot Record Parameter を読み込む
        /// </summary>
        private void ReadBPB()
        {
            // BPBの読込み
            ReadSector(0, BPB);
            LogUtil.Debug("--- BPB ---");
            // Logs the 512 boot-sector bytes at debug level, as hex and as ASCII.
            DumpByteData(BPB);
        }

        /// <summary>
        /// Boot Record Paramter を解析する
        /// 本メソッドで解析する値は、ファイルシステムが FAT32 であることを前提とする。
        /// SDカードのファイルシステムは、FAT から FAT32 に変更されるため、
        /// RDE の未使用エントリを使用済状態に変更するために
        /// 本メソッドで取得したパラメーターを使用する。
        /// </summary>
        /// <param name="bpbData">Boot Record Paramter のデータ</param>
        private void ParseBPB(byte[] bpbData)
        {
            // These are the little-endian fields of a FAT boot sector: bytes 11–12 hold bytes per
            // sector, 13 sectors per cluster, 14–15 reserved sectors, 16 the number of FATs, and
            // 36–39 sectors per FAT for FAT32. BitConverter reads them in machine byte order,
            // which is little-endian on Windows hosts.
            BPBBytePerSector = BitConverter.ToUInt16(new byte[] { bpbData[11], bpbData[12] }, 0);
            LogUtil.Info(string.Format("BPBBytePerSector : {0}", BPBBytePerSector));
            BPBRsvdSecCnt = BitConverter.ToUInt16(new byte[] { bpbData[14], bpbData[15] }, 0);
            LogUtil.Info(string.Format("BPBRsvdSecCnt : {0}", BPBRsvdSecCnt));
            BPBNumFATs = bpbData[16];
            LogUtil.Info(string.Format("BPBNumFATs : {0}", BPBNumFATs));
            BPBFATSz32 = BitConverter.ToUInt32(new byte[] { bpbData[36], bpbData[37], bpbData[38], bpbData[39] }, 0);
            LogUtil.Info(string.Format("BPBFATSz32 : {0}", BPBFATSz32));
            BPBSecPerClus = bpbData[13];
            LogUtil.Info(string.Format("BPBSecPerClus : {0}", BPBSecPerClus));
            // RDE の開始位置はセクター単位で保持する。
            PosStartRDE = (BPBRsvdSecCnt + (BPBNumFATs * BPBFATSz32));
            // For example, 32 reserved sectors and 2 FATs of 7000 sectors each give 32 + 2 × 7000
            // = 14032.
            LogUtil.Info(string.Format("PosStartRDE : {0}", PosStartRDE));
        }

        /// <summary>
        /// ファイルシステムがFAT32かどうかの確認を行う。
        /// </summary>
        /// <returns>true : FAT32である場合, false :そうでない場合</returns>
        public bool IsFat32()
        {
            LogUtil.Info("ファイルシステムの種別の確認処理実行。");
            bool ret = false;

            // ファイルシステムの種別の読込み
            byte[] fsTypeData = new byte[FILE_SYSTEM_TYPE_NUM_OF_BYTE];
            // Copies the 8 bytes at offset 82, the FAT32 file-system type field, which is padded
            // with spaces.
            Buffer.BlockCopy(BPB, FILE_SYSTEM_TYPE_POSITION, fsTypeData, 0, FILE_SYSTEM_TYPE_NUM_OF_BYTE);
            string fsType = Encoding.ASCII.GetString(fsTypeData);
            LogUtil.Info(string.Format("File System Type : {0}", fsType));

            // Compares all 8 bytes exactly, trailing spaces included, so an unpadded or lower-case
            // value returns false.
            if (fsType == "FAT32   ")
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// フォーマットされたSDカードかどうかのチェックを行う。
        /// ボリュームラベルはアプリケーション側でモデル番号と日時までセットする
        /// </summary>
        /// <returns></returns>
        public bool IsTargetSDCard()
        {
            LogUtil.Info("ボリュームラベルの確認処理実行。");
            bool ret = false;

            // ボリュームラベルの読込み
            byte[] volLabelData = new byte[VOLUMEN_LABEL_NUM_OF_BYTE];
            // The volume label is the 11 bytes at offset 71 of a FAT32 boot sector. Trim removes
            // the padding spaces before matching.
            Buffer.BlockCopy(BPB, VOLUMEN_LABEL_POSITION, volLabelData, 0, VOLUMEN_LABEL_NUM_OF_BYTE);
            string volLabel = Encoding.ASCII.GetString(volLabelData).Trim();
            LogUtil.Info(string.Format("Volume Label : {0}", volLabel));

            // 正規表現に使用できる文字 :  0-9, A-Z, a-z, !#$%'()-@^_`{}~
            // キ3つの区切り文字でフォーマットした場合は以下判定。
            if (Regex.IsMatch(volLabel, @"^[0-9a-zA-Z!#\$%&\(\)\-~@`\{\}_]{1,6}_\d\d_\d$"))
            {
                // The pattern needs 1 to 6 characters from the allowed set, then an underscore,
                // two digits, an underscore and one digit. For example, "CAM_12_3" passes, while
                // "CAM_12_34" or a label containing a space does not.
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// SDカードが破損しているかどうかをチェックする。
        /// RDE の未使用となっているべきエントリに記載があるかどうかで判定する。
        /// </summary>
        /// <returns>true : エントリに破損が検知された場合。, false 破損が検知されなかった場合</returns>
        public bool IsInvalidOnRDE()
        {
            LogUtil.Info("破損確認処理開始。");
            bool ret = false;

            // There are 512 / 32 = 16 entries per sector. The scan covers BPBSecPerClus sectors
            // from PosStartRDE, which is one cluster: with 64 sectors, that is 64 × 16 = 1024
            // entries.
            uint rdeRecordInSector = (BPBBytePerSector / IntervalOfRDEData);
            byte[] readBuffForInvalidRDE = new byte[BPBBytePerSector];
            byte[] entryData = new byte[EntrySize];

            // RDE の先頭セクターを上限として、読込みとチェックを走査する
            for (int i = 0; i < BPBSecPerClus; i++)
            {
                ReadSector(PosStartRDE + (uint)i, readBuffForInvalidRDE);
                DumpByteData(readBuffForInvalidRDE);

                for (int j = 0; j < rdeRecordInSector; j++)
                {
                    // もし使用されていないエントリに行き当たった場合は以降の処理を走査しない
                    if (readBuffForInvalidRDE[j * EntrySize] == 0)
                    {
                        // The first entry whose first byte is 0 decides the result. If all 32
                        // bytes are zero, the directory ends cleanly and the result is false. If
                        // any other byte is set, an entry marked as the end still holds data and
                        // the result is true. Nothing after that entry is examined.
                        Buffer.BlockCopy(readBuffForInvalidRDE, j * EntrySize, entryData, 0, EntrySize);
                        if (!IsEmptyEntry(entryData))
                        {
                            // 未使用の場所："0x00" というFATも検知されたら、エントリは壊れていると判定して終了
                            ret = true;
                        }
                        return ret;
                    }
                }
            }
            // Reached only when no entry in the cluster starts with 0, which counts as no damage.
            return ret;
        }

        /// <summary>
        /// RDE の壊れている場所から順に復元を行う。
        /// 壊れているエントリ、未使用エントリでない場所に
        /// エントリ破損を示す "0xE5" があったら、
        /// そこよりも前に壊れているところがないかを順にチェックし、
        /// 未使用エントリに当たったら、その場所から調査開始の場所まで、
        /// 連続でチェックして破損が検知されたら復元対象として壊れている部分を修復を行う
        /// </summary>
        public void RecoveryRDE()
        {
            LogUtil.Info("修復処理開始。");
            // The buffer holds a whole cluster: 512 × 64 = 32768 bytes, or 32768 / 32 = 1024
            // entries. It is read with one ReadSector call and written back with one WriteSector
            // call.
            uint rdeRecordInCluster = BPBBytePerSector * BPBSecPerClus / IntervalOfRDEData;
            byte[] readBuffRDERecord = new byte[BPBBytePerSector * BPBSecPerClus];
            bool needsRecovery = false;
            byte[] entryData = new byte[EntrySize];

            ReadSector(PosStartRDE, readBuffRDERecord);

            // 修復対象かどうかをチェックのみを実施
            needsRecovery = false;
            // Unlike IsInvalidOnRDE, the scan continues past each damaged entry and stops only at
            // the first all-zero entry, so every damaged entry before that point is patched.
            for (int counter = 0; counter < rdeRecordInCluster; counter++)
            {
                if (readBuffRDERecord[counter * EntrySize] == 0)
                {
                    Buffer.BlockCopy(readBuffRDERecord, counter * EntrySize, entryData, 0, EntrySize);
                    if (IsEmptyEntry(entryData))
                    {
                        break;
                    }
                    else
                    {
                        // 修復の必要あり。
                        readBuffRDERecord[counter * EntrySize] = 0xE5;
                        // Only the first byte changes, to 0xE5, the FAT mark for a deleted entry;
                        // the other 31 bytes stay as they were. The logged value is the byte
                        // offset inside the cluster, so entry 3 logs 96.
                        LogUtil.Info("Recovery Point : " + (counter * EntrySize).ToString());
                        if (!needsRecovery)
                        {
                            // フラグが立っていない時は立てておく
                            needsRecovery = true;
                        }
                    }
                }
            }

            // 修復が必要な存在した場合は、ここで修復セクターを書込み
            if (needsRecovery)
            {
                LogUtil.Info("修復処理実行。");
                // The cluster is written only if at least one entry was patched. Otherwise the
                // volume is never locked or written.
                WriteSector(PosStartRDE, readBuffRDERecord);
            }
        }

        /// <summary>
        /// エントリデータに値があるかどうかを判定する
        /// エントリデータに値がある場合は、エントリデータが正常な状態を表す判定を返す。
        /// </summary>
        /// <param name="entryData">エントリデータ</param>
        /// <returns>エントリデータがすべて 0 の場合は true を返す。</returns>
        private bool IsEmptyEntry(byte[] entryData)
        {
            // Returns true only when every byte is 0. An empty array also returns true.
            bool isEntryDataEmpty = true;
            for (int counter = 0; counter < entryData.Length; counter++)
            {
                // 一つでも 0 以外の値がなければ未作成状態を意味する
                if (entryData[counter] != 0)
                {
                    // 0以外が存在したら、問題ない状態と判定
                    isEntryDataEmpty = false;
                    break;
                }
            }
            return isEntryDataEmpty;
        }

        /// <summary>
        /// デバック用の不具合解析のための内容を出力する。
        /// </summary>
        /// <param name="data">出力するバイトデータ</param>
        private void DumpByteData(byte[] data)
        {
            // A hex line is logged after every 16 bytes. The buffers passed here are whole
            // sectors, so their lengths are multiples of 16.
            string enreyDataStr = "";
            LogUtil.Debug("------------------------------------------");
            for (int i = 0; i < data.Length; i++)
            {
                enreyDataStr += string.Format("{0:X2} ", data[i]);
                if ((i + 1) % 16 == 0)
                {
                    LogUtil.Debug(enreyDataStr);
                    enreyDataStr = "";
                }
            }
            LogUtil.Debug("------------------------------------------");
            // The same bytes decoded as ASCII, where bytes above 0x7F appear as '?'.
            LogUtil.Debug(Encoding.ASCII.GetString(data));
            LogUtil.Debug("");
            LogUtil.Debug("------------------------------------------");
        }
        #endregion
    }
}
