/*
 * Sends the start-upgrade command to a camera, waiting up to 10 s for the reply. The payload is
 * the firmware file's size in bytes written as decimal UTF-8 text, so a 1048576-byte file is sent
 * as "1048576". Only a reply exactly equal to "OK" returns normally; any other reply throws
 * UpgradeStartError.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using System;
using System.IO;
using System.Text;

namespace DTPlusCameraCommon.Command
{
    public static class UpgradeStarter
    {
        private static readonly int Timeout = 10000; //ms

        public static void Exec(string ip_, string firmware_)
        {
            LogUtil.Info("ファームウェアアップグレード：開始コマンド実行。");
            LogUtil.Info($"ファームウェアアップグレード：開始コマンド対象機器:{ip_}");

            //送信ファイルのサイズ取得
            var fileLength = new FileInfo(firmware_).Length.ToString();
            LogUtil.Info($"送信データサイズ:{fileLength}");

            var ret = string.Empty;
            var buffer = Encoding.UTF8.GetBytes(fileLength);
            ret = ExecuteCmd.Exec(ip_, buffer, Common.Constants.WipCommandConstans.StartFirmwareUpgradeCommand, Timeout);

            LogUtil.Info($"ファームウェアアップグレード：開始コマンド結果:{ret}");

            // This is an exact match, so a reply such as "OK " with extra characters counts as
            // failure, unlike the Contains check used for Wi-Fi setup.
            if (ret.Equals("OK"))
            {
                LogUtil.Info("ファームウェアアップグレード：開始コマンド実行完了。");
                return;
            }
            else
            {
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.UpgradeStartError);
            }
        }
    }
}
