/*
 * Holds the text defaults used to build and repair AppConfigValues; every value is a string
 * because the settings file stores strings.
 */
using System;
using DTPlusCameraCommon.Crypto;
namespace DTPlusCameraCommon.Common.Config
{
    internal class AppConfigDefaultValues
    {
        public const string PictureBitrate = "1400000";
        public const string LogLevel = "2";
        public const string RawToMp4Enabled = "true";
        public const string DrawDateTimeEnabled = "true";
        public const string ConvertBitrateEnabled = "true";

        /// <summary>
        /// Evaluated once when the class is first used, so the default is that moment; in the
        /// format, / and : become the current culture's separators.
        /// </summary>
        public static readonly string SelectedDateTimeToPlay = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        /// <summary>
        /// The current user's roaming application data folder.
        /// </summary>
        public static readonly string DLRawDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public const string PrevSettingsSSID = "DTPLUS_CAMERA";
        /// <summary>
        /// An empty password, stored encrypted as the Wi-Fi settings screen reads it.
        /// </summary>
        public static readonly string PrevSettingsPassword = CryptoUtil.EncToBase64(string.Empty);
        public const string PrevSettingsModuleName = "DBOX_CAM";
        public const string ConnectRssiThreshold = "-70";
        public const string DownloadFileToViewMax = "3000";
        public const string RTCTimeDisplayEnabled = "false";
        public const string ErrorLEDButtonEnabled = "false";
    }
}
