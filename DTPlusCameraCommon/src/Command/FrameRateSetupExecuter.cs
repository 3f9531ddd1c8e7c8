/*
 * Sends the frame rate text as UTF-8 with command code 303 to the device at ip_ and throws
 * FrameRateSettingError unless the reply contains OK.
 */
using System.Text;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Command
{
    public class FrameRateSetupExecuter
    {
        /// <summary>
        /// カメラのフレームレートを設定する
        /// </summary>
        /// <param name="ip_"></param>
        /// <param name="frameRate_"></param>
        public static void Exec(string ip_, string frameRate_)
        {
            LogUtil.Info("フレームレート変更処理実行。");
            LogUtil.Info(string.Format(@"フレームレート変更処理対象{0}", ip_));

            //交信結果用
            string result = string.Empty;

            // The value is passed through as text without range or format checks here, so only the
            // device's reply can reject it.
            byte[] data = Encoding.UTF8.GetBytes(frameRate_);
            result = ExecuteCmd.Exec(ip_, data, 303);
            LogUtil.Debug(string.Format(@"フレームレート変更処理実行結果:{0}", result));

            if (result.Contains("OK"))
            {
                LogUtil.Info("フレームレート変更処理完了。");
            }
            else
            {
                LogUtil.Error("フレームレート変更処理エラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.FrameRateSettingError);
            }
        }
    }
}
