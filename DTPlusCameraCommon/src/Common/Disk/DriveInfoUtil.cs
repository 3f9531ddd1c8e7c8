/*
 * Returns and logs the bytes free to the current user on the named drive; an invalid drive name
 * makes the DriveInfo constructor throw ArgumentException.
 */
using System.IO;
using DTPlusCameraCommon.Common.Log;
namespace DTPlusCameraCommon.Common.Disk
{
    public class DriveInfoUtil
    {
        public static long FetchFreeSize(string driveName_)
        {
            long result = 0;
            DriveInfo driveInfo = new DriveInfo(driveName_);
            result = driveInfo.AvailableFreeSpace;
            LogUtil.Info(string.Format("ドライブ：{0} の空き容量 --- {1}B", driveName_, result));
            return result;
        }
    }
}
