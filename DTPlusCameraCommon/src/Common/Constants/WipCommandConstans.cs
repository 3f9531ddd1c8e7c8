/*
 * Names the command codes used in requests to the devices and in packets from them. The camera
 * upgrade uses 0x0B to start, 0x0C as the camera's file request, 0x0D when the data has arrived,
 * 0x0E to apply the image and 0x16 when rewriting is done.
 */
namespace DTPlusCameraCommon.Common.Constants
{
    /// <summary>
    /// Internal, so only code in this assembly can use the codes; each fits in one byte, which
    /// CameraUpgradeExecuter relies on when it reads the incoming code from a single byte.
    /// </summary>
    internal class WipCommandConstans
    {
        //
        // デバイス名変更リクエスト
        //
        internal const short EditDeviceNameCommand = 0x3D;

        //
        // 無線LAN設定変更リクエスト
        //
        internal const short EditWifiSetupCommand = 0x36;

        //
        // SDフォーマットリクエスト
        //
        internal const short FormatSDCardCommand = 0x2D;

        //
        // 本体リブートリクエスト
        //
        internal const short RebootDeviceCommand = 0x48;

        //
        // 本体初期化リクエスト
        //
        internal const short FactoryResetCommand = 0x39;

        //
        // DTLink：ファームアップデートリクエスト
        //
        internal const short StartFirmwareUpgradeCommand = 0x3F;

        // DTLink：ファーム送信リクエスト
        //
        internal const short SendFirmwareCommand = 0x40;

        //
        // DTLink：アップデート用データ送信完了リクエスト
        //
        internal const short FirmwareUpgradeDataSendCompCommand = 0x42;

        //
        // カメラ：ファームアップデートリクエスト
        //
        internal const short StartCameraFirmwareUpgradeCommand = 0x0B;

        //
        // カメラ：ファーム送信リクエスト
        //
        internal const short SendCameraFirmwareCommand = 0x0C;

        //
        // カメラ：アップデート用データ送信完了リクエスト
        //
        internal const short CameraFirmwareUpgradeDataSendCompCommand = 0x0D;

        //
        // カメラ：ファームイメージ書換リクエスト
        //
        internal const short ApplyCameraFirmwareUpgradeCommand = 0x0E;

        //
        // カメラ：ファーム　>イメージ書き換え　完了
        //
        internal const short CompCameraFirmwareUpgradeCommand = 0x16;
    }
}
