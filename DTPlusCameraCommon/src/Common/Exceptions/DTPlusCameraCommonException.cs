/*
 * Exception that carries an ExceptionCode, whose name also becomes the Message. The enum lists
 * primary codes numbered implicitly from 0, then aliases that reuse a primary code's value. Code
 * that catches the exception can compare id against either name.
 */
using System;

namespace DTPlusCameraCommon.Common.Exceptions
{
    /// <summary>
    /// 共通ライブラリの例外クラス。発生箇所を示すコードを保持する。
    /// </summary>
    public class DTPlusCameraCommonException : Exception
    {
        /// <summary>
        /// 例外コード
        /// </summary>
        public enum ExceptionCode
        {
            /// <summary>
            /// Values follow declaration order from 0. Inserting or reordering entries shifts the
            /// number of every later code, and of the aliases that refer to it by name.
            /// </summary>
            Unknown,
            UnknownStateError,
            VersionError,
            AESSettingsError,
            CameraColorSettingError,
            CameraUpgradeRebootError,
            CameraUpgradeSendFileError,
            CameraUpgradeStartError,
            DOWNLOAD_ABORTED,
            DeviceNameSettingError,
            DownloadAbend,
            ErrorLEDLightError,
            FIRMWARE_UPDATE_COMMAND_REBOOT_ERROR,
            FactoryResetError,
            FrameRateSettingError,
            FsReadEror,
            FsWriteError,
            MFInitializeError,
            NOT_FOUND_SPECIFIED_TIME_DATA,
            NOT_PLAIABLE_RECORDING_FILE_IS_SPECIFIED,
            NetworkDiscconectError,
            PowerShellCmdTimeout,
            RebootError,
            RecordingTimeSettingError,
            RliotError,
            SDCardFormatError,
            SDCardNotExistError,
            StopRecordingError,
            UdpStreamingExtendError,
            UdpStreamingStartError,
            UnknownFileNameFormatError,
            UpgradeSendFileError,
            UpgradeStartError,
            WifiSettingError,

            // 画面側で参照する名前（送出側の同じコードを指す）
            CAMERA_MODULE_SD_CARD_ERROR = SDCardNotExistError,
            CAMERA_MODULE_RECEIVE_ERROR = SDCardFormatError,
            CameraColorSet = CameraColorSettingError,
            FIRMWARE_UPDATE_START_RESPONSE_ERROR = UpgradeStartError,
            FIRMWARE_UPDATE_SEND_FILE_RESPONSE_ERROR = UpgradeSendFileError,
            FrameRateSet = FrameRateSettingError,
            RecordingTimeSet = RecordingTimeSettingError,
            STOP_RECORDING_ERROR_RESPONSE = StopRecordingError,
            UPDATE_DATA_SETTING_ERROR = DeviceNameSettingError,
            WIFI_SETTING_ERROR = WifiSettingError,
        }

        /// <summary>
        /// 例外コード
        /// </summary>
        public ExceptionCode id;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id_">例外コード</param>
        public DTPlusCameraCommonException(ExceptionCode id_)
            : base(id_.ToString())
        {
            // id is a public mutable field. The Message keeps the name captured at construction
            // even if id is changed later.
            id = id_;
        }
    }
}
