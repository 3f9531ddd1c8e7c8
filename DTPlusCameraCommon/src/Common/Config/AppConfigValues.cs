/*
 * Describes the settings file as fifteen public string properties, the form XmlSerializer reads
 * and writes through the implicit parameterless constructor. CreateDefaultObj fills every property
 * from AppConfigDefaultValues and stamps the running assembly's version. IsValidVersion compares
 * the stored version with the running one, UpdateValues resets a subset for older files, and
 * IsExistNullValue with CorrectNullConfigValues detects and fills empty entries. AppConfig.Init
 * calls them in that order after each load.
 */
using System;
using System.Reflection;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Common.Config
{
    // appName_appSettings.xml のフォーマット構造体

    public class AppConfigValues
    {
        public string PictureBitrate { get; set; }
        public string LogLevel { get; set; }
        public string RawToMp4Enabled { get; set; }
        public string DrawDateTimeEnabled { get; set; }
        public string ConvertBitrateEnabled { get; set; }
        public string PrevSettingsSSID { get; set; }
        public string PrevSettingsPassword { get; set; }
        public string PrevSettingsModuleName { get; set; }
        public string ConnectRssiThreshold { get; set; }
        public string DownloadFileToViewMax { get; set; }
        public string RTCTimeDisplayEnabled { get; set; }
        public string ErrorLEDButtonEnabled { get; set; }
        public string Version { get; set; }
        public string SelectedDateTimeToPlay { get; set; }
        public string DLRawDirectory { get; set; }

        public static AppConfigValues CreateDefaultObj(string appName)
        {
            // Each call returns a new object; SelectedDateTimeToPlay is the time captured when
            // AppConfigDefaultValues was first used, not the time of this call.
            AppConfigValues appConfigValues = new AppConfigValues
            {
                PictureBitrate = AppConfigDefaultValues.PictureBitrate,
                LogLevel = AppConfigDefaultValues.LogLevel,
                RawToMp4Enabled = AppConfigDefaultValues.RawToMp4Enabled,
                DrawDateTimeEnabled = AppConfigDefaultValues.DrawDateTimeEnabled,
                ConvertBitrateEnabled= AppConfigDefaultValues.ConvertBitrateEnabled,
                PrevSettingsSSID = AppConfigDefaultValues.PrevSettingsSSID,
                PrevSettingsPassword = AppConfigDefaultValues.PrevSettingsPassword,
                PrevSettingsModuleName = AppConfigDefaultValues.PrevSettingsModuleName,
                ConnectRssiThreshold = AppConfigDefaultValues.ConnectRssiThreshold,
                DownloadFileToViewMax = AppConfigDefaultValues.DownloadFileToViewMax,
                RTCTimeDisplayEnabled = AppConfigDefaultValues.RTCTimeDisplayEnabled,
                ErrorLEDButtonEnabled = AppConfigDefaultValues.ErrorLEDButtonEnabled,
                SelectedDateTimeToPlay = AppConfigDefaultValues.SelectedDateTimeToPlay,
                DLRawDirectory = AppConfigDefaultValues.DLRawDirectory,
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
            };
            return appConfigValues;
        }

        /// <summary>
        /// Returns true for the same version, false for a missing or older one, and throws
        /// VersionError for a newer one.
        /// </summary>
        public bool IsValidVersion()
        {
            // 現行バージョンより古い場合
            if (Version == null)
            {
                // A file written without a Version element is treated as older.
                return false;
            }
            
            // An empty or malformed string throws from the Version constructor, which
            // AppConfig.Init treats as an unreadable file.
            Version objVersion = new Version(this.Version);

            // 現行と同一バージョンの場合
            Version execVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (objVersion.CompareTo(execVersion) == 0)
            {
                return true;
            }
            else if (objVersion.CompareTo(execVersion) == -1)
            {
                return false;
            }
            else
            {
                // 現行より後のバージョンだった場合は例外送出
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.VersionError);
            }
        }

        /// <summary>
        /// Calls IsValidVersion again, so it does nothing for the current version and throws
        /// VersionError for a newer one.
        /// </summary>
        public void UpdateValues()
        {
            // 現行バージョンの場合は更新処理をスルー
            if (IsValidVersion()) return;

            // iniの各項目を上書き初期化
            PictureBitrate = AppConfigDefaultValues.PictureBitrate;
            // With PictureBitrate above, seven settings are reset to defaults; the SSID, password,
            // module name, RTC and error LED flags, play time and download folder keep their
            // stored values.
            LogLevel = AppConfigDefaultValues.LogLevel;
            RawToMp4Enabled = AppConfigDefaultValues.RawToMp4Enabled;
            DrawDateTimeEnabled = AppConfigDefaultValues.DrawDateTimeEnabled;            
            ConvertBitrateEnabled = AppConfigDefaultValues.ConvertBitrateEnabled;
            ConnectRssiThreshold = AppConfigDefaultValues.ConnectRssiThreshold;
            DownloadFileToViewMax = AppConfigDefaultValues.DownloadFileToViewMax;
            // Stamping the current version makes IsValidVersion return true on the next load, so
            // the reset happens once per upgrade.
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            
        }

        /// <summary>
        /// 設定項目にヌル値があるかチェック
        /// </summary>
        /// <returns></returns>
        public bool IsExistNullValue()
        {
            // Every property is checked, and an empty string counts the same as a missing one.
            bool returnValue = false;

            // Stops at the first empty property; one is enough to make AppConfig.Init call
            // CorrectNullConfigValues and save.
            if (String.IsNullOrEmpty(PictureBitrate) ||
                String.IsNullOrEmpty(LogLevel) ||
                String.IsNullOrEmpty(RawToMp4Enabled) ||
                String.IsNullOrEmpty(DrawDateTimeEnabled) ||
                String.IsNullOrEmpty(ConvertBitrateEnabled) ||
                String.IsNullOrEmpty(ConnectRssiThreshold) ||
                String.IsNullOrEmpty(DownloadFileToViewMax) ||
                String.IsNullOrEmpty(RTCTimeDisplayEnabled) ||
                String.IsNullOrEmpty(Version) ||
                String.IsNullOrEmpty(PrevSettingsSSID) ||
                String.IsNullOrEmpty(PrevSettingsPassword) ||
                String.IsNullOrEmpty(PrevSettingsModuleName) ||
                String.IsNullOrEmpty(ErrorLEDButtonEnabled) ||
                String.IsNullOrEmpty(SelectedDateTimeToPlay) ||
                String.IsNullOrEmpty(DLRawDirectory)
                )
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// 設定値を正常な値に修正
        /// </summary>
        public void CorrectNullConfigValues(string appName)
        {
            // Only empty properties are replaced, one by one, so stored values survive; a file
            // missing only LogLevel gets 2 and keeps everything else.
            if (String.IsNullOrEmpty(PictureBitrate))
            {
                PictureBitrate = AppConfigDefaultValues.PictureBitrate;
            }
            if (String.IsNullOrEmpty(LogLevel))
            {
                LogLevel = AppConfigDefaultValues.LogLevel;
            }
            if (String.IsNullOrEmpty(RawToMp4Enabled))
            {
                RawToMp4Enabled = AppConfigDefaultValues.RawToMp4Enabled;
            }
            if (String.IsNullOrEmpty(DrawDateTimeEnabled))
            {
                DrawDateTimeEnabled = AppConfigDefaultValues.DrawDateTimeEnabled;
            }
            if (String.IsNullOrEmpty(ConvertBitrateEnabled))
            {
                ConvertBitrateEnabled = AppConfigDefaultValues.ConvertBitrateEnabled;
            }
            if (String.IsNullOrEmpty(ConnectRssiThreshold))
            {
                ConnectRssiThreshold = AppConfigDefaultValues.ConnectRssiThreshold;
            }
            if (String.IsNullOrEmpty(DownloadFileToViewMax))
            {
                DownloadFileToViewMax = AppConfigDefaultValues.DownloadFileToViewMax;
            }
            if (String.IsNullOrEmpty(RTCTimeDisplayEnabled))
            {
                RTCTimeDisplayEnabled = AppConfigDefaultValues.RTCTimeDisplayEnabled;
            }
            if (string.IsNullOrEmpty(Version))
            {
                // A missing version becomes the running assembly's, which also marks the file as
                // current for IsValidVersion.
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            if (String.IsNullOrEmpty(PrevSettingsSSID))
            {
                PrevSettingsSSID = AppConfigDefaultValues.PrevSettingsSSID;
            }
            if (String.IsNullOrEmpty(PrevSettingsPassword))
            {
                // The default is the encrypted empty password from AppConfigDefaultValues, not a
                // plain empty string.
                PrevSettingsPassword = AppConfigDefaultValues.PrevSettingsPassword;
            }
            if (String.IsNullOrEmpty(PrevSettingsModuleName))
            {
                PrevSettingsModuleName = AppConfigDefaultValues.PrevSettingsModuleName;
            }
            if (String.IsNullOrEmpty(ErrorLEDButtonEnabled))
            {
                ErrorLEDButtonEnabled = AppConfigDefaultValues.ErrorLEDButtonEnabled;
            }
            if (String.IsNullOrEmpty(SelectedDateTimeToPlay))
            {
                // Takes the default captured once per process, so repeated fixes in one run give
                // the same time.
                SelectedDateTimeToPlay = AppConfigDefaultValues.SelectedDateTimeToPlay;
            }
            if (String.IsNullOrEmpty(DLRawDirectory))
            {
                DLRawDirectory = AppConfigDefaultValues.DLRawDirectory;
            }
        }

    }
}
