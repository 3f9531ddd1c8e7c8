/*
 * Sends the apply-image command (0x0E) with an empty payload and a 180000 timeout, and throws
 * CameraUpgradeRebootError unless the reply is exactly OK.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using System;

namespace DTPlusCameraCommon.Command
{
    public static class CameraUpgradeProcessResetter
    {
        private static readonly int Timeout = 180000;

        /// <summary>
        /// カメラアップグレードプロセスの再起動を実行する
        /// </summary>
        /// <param name="ip_">IPアドレス</param>
        public static void Exec(string ip_)
        {
            LogUtil.Info("カメラファームウェアアップグレード：プロセス再起動実行。");
            LogUtil.Info(string.Format(@"カメラファームウェアアップグレード：プロセス再起動対象機器:{0}", ip_));

            string result = string.Empty;
            byte[] data = new byte[0];

            // Called from CameraUpgradeExecuter while the camera's upgrade connection is still
            // open; that connection is dropped only after this returns.
            result = ExecuteCmd.Exec(ip_, data, Common.Constants.WipCommandConstans.ApplyCameraFirmwareUpgradeCommand, Timeout);
            LogUtil.Info(string.Format(@"カメラファームウェアアップグレード：プロセス再起動結果:{0}", result));

            // Exact, case-sensitive match; any extra characters make it fail.
            if (result.Equals("OK"))
            {
                LogUtil.Info("カメラファームウェアアップグレード：プロセス再起動完了。");
            }
            else
            {
                throw new DTPlusCameraCommonException(
                    DTPlusCameraCommonException.ExceptionCode.CameraUpgradeRebootError);
            }
        }
    }
}
