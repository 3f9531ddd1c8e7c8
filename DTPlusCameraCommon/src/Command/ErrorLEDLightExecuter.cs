/*
 * Sends command code 93 with an empty payload to the device at ip_, logs the reply at Info level,
 * and throws ErrorLEDLightError unless the reply contains OK.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
namespace DTPlusCameraCommon.Command
{
    public class ErrorLEDLightExecuter
    {
        /// <summary>
        /// エラーLED点灯リクエストを実行する
        /// </summary>
        /// <param name="ip_">IPアドレス入力</param>
        public static void Exec(string ip_)
        {
            LogUtil.Info("エラーLED点灯処理実行。");
            LogUtil.Info(string.Format(@"エラーLED点灯処理実行:{0}", ip_));

            //交信結果用
            string result = string.Empty;
            // The request carries no data; the command code alone selects the action.
            byte[] data = new byte[0];

            //交信依頼
            result = ExecuteCmd.Exec(ip_, data, 93);
            LogUtil.Info(string.Format(@"エラーLED点灯処理実行結果:{0}", result));

            // Any reply containing OK counts as success.
            if (result.Contains("OK"))
            {
                LogUtil.Info("エラーLED点灯処理完了。");
            }
            else
            {
                LogUtil.Error("エラーLED点灯処理エラー。");
                throw new DTPlusCameraCommonException(
                    DTPlusCameraCommonException.ExceptionCode.ErrorLEDLightError);
            }
        }
    }
}
