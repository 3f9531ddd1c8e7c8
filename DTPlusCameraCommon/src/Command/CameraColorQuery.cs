/*
 * Sends command code 40 with an empty payload to the device at ip_ and returns its reply string
 * without checking it, so the caller must interpret and validate the result.
 */
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Command
{
    public class CameraColorQuery
    {
        private static readonly int Timeout = 3000;

        /// <summary>
        /// カメラの色調整値を問い合わせる
        /// </summary>
        /// <param name="ip_"></param>
        /// <returns></returns>
        public static string Exec(string ip_)
        {
            LogUtil.Info("色調整設定値問合せ実行。");
            LogUtil.Info(string.Format(@"色調整設定値問合せ対象機器:{0}", ip_));

            //交信結果用
            string result = string.Empty;
            byte[] data = new byte[0];
            // Timeout (3000) is passed as ExecuteCmd.Exec's timeout argument.
            result = ExecuteCmd.Exec(ip_, data, 40, Timeout);
            LogUtil.Info(string.Format(@"色調整設定値問合せ実行結果:{0}", result));

            return result;
        }
    }

}
