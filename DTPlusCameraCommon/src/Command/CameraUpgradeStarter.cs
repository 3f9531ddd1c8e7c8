/*
 * Announces a camera firmware upgrade by sending the firmware file's size with the start command
 * (0x0B). It throws CameraUpgradeStartError unless the reply is exactly OK; CameraUpgradeExecuter
 * calls it after its listener is open.
 */
using System.Text;
using DTPlusCameraCommon.Common.Log;
using System.IO;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Command
{
    public static class CameraUpgradeStarter
    {
        private static readonly int Timeout = 10000;

        /// <summary>
        /// カメラのアップグレード開始のコマンド送信を行う。
        /// </summary>
        /// <param name="ip_">IPアドレス</param>
        public static void Exec(string ip_, string firmware_)
        {
            LogUtil.Info("カメラファームウェアアップグレード：開始コマンド実行。");
            LogUtil.Info(string.Format(@"カメラファームウェアアップグレード：開始コマンド対象機器:{0}", ip_));

            // ファイルサイズをDTLINKSに送る
            var fileSize = new FileInfo(firmware_).Length.ToString();
            // The size is the byte length as decimal text, so a 1048576-byte file sends 1048576 as
            // UTF-8; FileInfo.Length throws FileNotFoundException for a missing file before
            // anything is sent.
            LogUtil.Info(string.Format(@"送信データサイズ:{0}", fileSize));

            // 一時結果入れ物
            string result = string.Empty;

            // ファイル情報をbyte配列化
            byte[] data = Encoding.UTF8.GetBytes(fileSize);

            // ＤＴＬＩＮＫＳ側から返る実行結果情報返却値
            result = ExecuteCmd.Exec(ip_, data, Common.Constants.WipCommandConstans.StartCameraFirmwareUpgradeCommand, Timeout);
            LogUtil.Info(string.Format(@"カメラファームウェアアップグレード：開始コマンド結果:{0}", result));

            if (result.Equals("OK"))
            {
                LogUtil.Info("カメラファームウェアアップグレード：開始コマンド実行完了。");
            }
            else
            {
                throw new DTPlusCameraCommonException(
                    DTPlusCameraCommonException.ExceptionCode.CameraUpgradeStartError);
            }
        }
    }
}
