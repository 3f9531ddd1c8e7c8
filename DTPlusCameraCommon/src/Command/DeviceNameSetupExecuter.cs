/*
 * Sends a new device name as UTF-8 text with EditDeviceNameCommand (0x3D) to the device at ip_,
 * and throws DeviceNameSettingError unless the reply contains OK.
 */
using System.Text;

namespace DTPlusCameraCommon.Command
{
    using DTPlusCameraCommon.Common.Log;
    using DTPlusCameraCommon.Common.Exceptions;

    public class DeviceNameSetupExecuter
    {
        /// <summary>
        /// デバイス名を変更する
        /// </summary>
        /// <param name="ip_"></param>
        /// <param name="deviceName_"></param>
        public static void Exec(string ip_, string deviceName_)
        {
            LogUtil.Info("デバイス名変更処理実行。");
            LogUtil.Info(string.Format(@"デバイス名変更処理対象{0}", ip_));

            //交信結果用
            string result = string.Empty;

            // The name is not checked for length or characters here; a null name makes
            // Encoding.GetBytes throw.
            byte[] data = Encoding.UTF8.GetBytes(deviceName_);
            result = ExecuteCmd.Exec(ip_, data, Common.Constants.WipCommandConstans.EditDeviceNameCommand);
            LogUtil.Debug(string.Format(@"デバイス名変更処理実行結果:{0}", result));

            // Any reply containing OK counts as success.
            if (result.Contains("OK"))
            {
                LogUtil.Info("デバイス名変更処理完了。");
            }
            else
            {
                LogUtil.Error("デバイス名変更処理エラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.DeviceNameSettingError);
            }
        }
    }
}
