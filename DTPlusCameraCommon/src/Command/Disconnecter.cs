/*
 * Sends command code 8 with an empty payload to the device at ip_ and throws
 * NetworkDiscconectError unless the reply contains OK.
 */
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// Internal with a private constructor, so it is only used through its static Exec from inside
    /// this assembly.
    /// </summary>
    internal class Disconnecter
    {
        private Disconnecter() { }

        /// <summary>
        /// 切断リクエスト
        /// </summary>
        /// <param name="ip_"></param>
        internal static void Exec(string ip_)
        {
            LogUtil.Info("ネットワーク切断コマンド実行。");
            LogUtil.Info(string.Format(@"ネットワーク切断処理対象IP:{0}", ip_));

            //交信結果用
            string result = string.Empty;
            byte[] data = new byte[0];

            //交信依頼
            result = ExecuteCmd.Exec(ip_, data, 8);
            LogUtil.Debug(string.Format(@"切断処理実行結果:{0}", result));
            if (result.Contains("OK"))
            {
                LogUtil.Info("切断処理完了。");
            }
            else
            {
                LogUtil.Error("切断処理エラー。");
                throw new DTPlusCameraCommonException(
                    DTPlusCameraCommonException.ExceptionCode.NetworkDiscconectError);
            }
        }

    }
}
