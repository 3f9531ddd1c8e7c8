/*
 * Wraps a mutable, initially empty list of DLFileInfo records for download.
 */
using System.Collections.Generic;

namespace DTPlusCameraCommon.Data
{
    /// <summary>
    /// ダウンロード対象ファイル情報の一覧を格納する
    /// </summary>
    public class DLFileInfoData
    {
        public List<DLFileInfo> FileInfoList = new List<DLFileInfo>();
    }
}
