/*
 * An immutable record of one file to download: its name plus an optional size, time text and
 * folder, all kept as strings.
 */
using System;

namespace DTPlusCameraCommon.Data
{
    /// <summary>
    /// ダウンロード対象ファイルの情報を格納する
    /// </summary>
    public class DLFileInfo
    {
        public String fileName { get; private set; }

        public String fileSize { get; private set; }

        public String timeInfo { get; private set; }
        public String dirPath { get; private set; }

        /// <summary>
        /// Each constructor sets only the values it takes and leaves the rest null, so readers must
        /// allow for a missing size, time or folder.
        /// </summary>
        public DLFileInfo(String fileName_, String fileSize_, String timeInfo_)
        {
            fileName = fileName_;
            fileSize = fileSize_;
            timeInfo = timeInfo_;
        }

        public DLFileInfo(String fileName_)
        {
            fileName = fileName_;
        }

        public DLFileInfo(String fileName_, String dirPath_)
        {
            fileName = fileName_;
            dirPath = dirPath_;
        }


        public DLFileInfo(String fileName_, String fileSize_, String timeInfo_, String dirPath_)
        {
            fileName = fileName_;
            fileSize = fileSize_;
            timeInfo = timeInfo_;
            dirPath = dirPath_;
        }
    }
}
