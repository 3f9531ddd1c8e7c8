/*
 * Sends the recording time text as UTF-8 with command code 305 to the device at ip_ and throws
 * RecordingTimeSettingError unless the reply contains OK.
 */
using System.Text;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Command
{
    public class RecordingTimeSetupExecuter
    {
 
        /// <summary>
        /// カメラの録画時間を変更する
        /// </summary>
        /// <param name="ip_"></param>
        public static void Exec(string ip_, string recordingTime_)
        {
            LogUtil.Info("録画時間変更処理実行。");
            LogUtil.Info(string.Format(@"録画時間変更処理対象{0}", ip_));

            //交信結果用
            string result = string.Empty;

            // No unit or range check is done here; a null value makes Encoding.GetBytes throw
            // before any request is sent.
            byte[] data = Encoding.UTF8.GetBytes(recordingTime_);
            result = ExecuteCmd.Exec(ip_, data, 305);
            LogUtil.Debug(string.Format(@"録画時間変更処理実行結果:{0}", result));

            if (result.Contains("OK"))
            {
                LogUtil.Info("録画時間変更処理完了。");
            }
            else
            {
                LogUtil.Error("録画時間変更処理エラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.RecordingTimeSettingError);
            }
        }
    }
}
