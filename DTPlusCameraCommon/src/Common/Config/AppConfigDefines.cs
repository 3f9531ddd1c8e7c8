/*
 * Holds process-wide names, paths and flags shared through static members; the paths must be
 * assigned before the Make methods are used, as Path.Combine throws on null.
 */
using System;
using System.IO;

namespace DTPlusCameraCommon.Common.Config
{
    public class AppConfigDefines
    {
        public const string AppName = "DT+Camera";
        public static string AppInstallDir;
        public static string SettingsFilePath;
        public static string AppOutputDir;

        /// <summary>
        /// Starts true; while false, AppConfig.Save writes nothing and Init deletes no settings
        /// file.
        /// </summary>
        public static bool IsFirstStartProcess = true;

        public static string WM_DTX_STR = "WM_DTX_SYNC_TO_TIME";
        public static string WM_DTX_STR_MEASURE = "WM_DTX_SYNC_TRACE";
        public static uint WM_DTX_SYNC_TO_TIME;
        public static uint WM_DTX_SYNC_TO_TRACE;
        public static uint WM_DTX_CHECK_LOADED_REPORT;
        public const string WM_DTX_STR_CHECK_LOADED_REPORT = "WM_DTX_CHECK_LOADED_REPORT";

        /// <summary>
        /// HUB連動で起動した場合に、プレイ対象となるRawのファイルパス
        /// </summary>
        public static string RawFilePathForHubMode = "";
        /// <summary>
        /// HUB連動しているかどうか
        /// </summary>
        public static bool IsHubMode { get { return !String.IsNullOrEmpty(RawFilePathForHubMode); } }

        private static string _selectDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        /// <summary>
        /// A stored folder that no longer exists is not cleared; the getter falls back to the
        /// desktop on each read while it is missing and returns it again if it reappears.
        /// </summary>
        public static string SelectDir
        {
            get
            {
                // 前回の選択値が有効であるか（存在するHDDか）チェックＯＫだったら選択結果を前回値でスルー更新
                if (Directory.Exists(_selectDir))
                {
                    return _selectDir;
                }
                else
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                }
            }
            set
            {
                _selectDir = value;
            }
        }

        public const string CorporateName = "obrovik";

        public static string MakeRootDataPath(string localPath)
        {
            // For example localPath log under AppInstallDir D becomes D, DT+Camera and log joined
            // with the platform's separator.
            return Path.Combine(AppInstallDir, AppName, localPath);
        }

        public static string MakeAppDataPath(string localPath)
        {
            // Adds the obrovik and DT+Camera folders under AppOutputDir before localPath.
            return Path.Combine(AppOutputDir, CorporateName, AppName, localPath);
        }
    }


}
