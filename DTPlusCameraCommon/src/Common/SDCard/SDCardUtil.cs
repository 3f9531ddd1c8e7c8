/*
 * Finds the SD card by scanning removable drives for an error.log file at their root, and reads
 * names from a drive's volume label. IsSetSDCard accepts a card only when exactly one removable
 * drive has that file, and ReadSDCardDriveName checks it before picking that drive. The two Fetch
 * methods log any failure and return an empty string instead of throwing.
 */
using DTPlusCameraCommon.Common.Log;
using System;
using System.IO;

namespace DTPlusCameraCommon.Common.SDCard
{
    /// <summary>
    /// SDカードのユーティリティクラス。
    /// </summary>
    public class SDCardUtil
    {
        #region 定数
        /// <summary>
        /// Marker file whose presence at a removable drive's root identifies that drive as the
        /// card.
        /// </summary>
        public const string ErrLogName = "error.log";
        #endregion

        #region 公開メソッド

        /// <summary>
        /// 接続ドライブから機器名を取得する。
        /// </summary>
        /// <param name="driveName_">ドライブ名</param>
        /// <returns>機器名</returns>
        public static string FetchModuleName(string driveName_)
        {
            string moduleName = "";
            try
            {
                DriveInfo myDriveInfo = new DriveInfo(driveName_);
                // An invalid drive name or a drive that is not ready throws here, and the catch
                // turns either case into "".
                moduleName = myDriveInfo.VolumeLabel;
            }
            catch (Exception e)
            {
                LogUtil.Error("SDカードから機器名を取得する際にエラーが発生しました。", e);
            }
            return moduleName;
        }

        /// <summary>
        /// 接続されている編成名を取得する。
        /// </summary>
        /// <param name="driveName_">ドライブ名</param>
        /// <returns>編成名</returns>
        public static string FetchTrainSetName(string driveName_)
        {
            string trainSetName = "";
            try
            {
                DriveInfo myDriveInfo = new DriveInfo(driveName_);
                // Keeps the text before the first underscore, e.g. label "T01_CAM2" gives "T01"; a
                // label without '_' is returned whole.
                trainSetName = myDriveInfo.VolumeLabel.Split('_')[0];
            }
            catch (Exception e)
            {
                LogUtil.Error("SDカードから編成名を取得する際にエラーが発生しました。", e);
            }
            return trainSetName;
        }

        /// <summary>
        /// SDカードのドライブ名を取得する。
        /// </summary>
        /// <returns>ドライブ名</returns>
        public static string ReadSDCardDriveName()
        {
            // The drives are scanned once here and again below; "" means that no card, or more
            // than one, was found.
            if (!IsSetSDCard())
            {
                return ""; 
            }

            string driveName = "";
            DriveInfo[] myDrives = DriveInfo.GetDrives();
            for (int i = 0; i < myDrives.Length; i++)
            {
                if (myDrives[i].DriveType == DriveType.Removable)
                {
                    LogUtil.Info(myDrives[i].Name);
                    if (File.Exists(Path.Combine(myDrives[i].Name, ErrLogName)))
                    { 
                        // The name includes the root separator, e.g. "E:\".
                        driveName = myDrives[i].Name;
                        break;
                    }
                }
            }
            return driveName;
        }

        /// <summary>
        /// SDカードがセットされているか判定する。
        /// </summary>
        /// <returns>true:セットされている、false:されてない</returns>
        public static bool IsSetSDCard()
        {
            bool result = false;
            DriveInfo[] myDrives = DriveInfo.GetDrives();
            int count = 0;
            for (int i = 0; i < myDrives.Length; i++)
            {
                if (myDrives[i].DriveType == DriveType.Removable)
                {
                    LogUtil.Info(myDrives[i].Name);
                    if (File.Exists(Path.Combine(myDrives[i].Name, ErrLogName)))
                    {
                        count++;
                    }
                }
            }
            // Zero drives and several drives both give false; only the several-drives case is
            // logged, so callers cannot tell the two apart from the return value.
            if (count == 1)
            {
                result = true;
            }
            else if (1 < count)
            {
                LogUtil.Info("判定対象ファイルを持つドライブが複数あります。");
            }

            return result;
        }
        #endregion
    }
}
