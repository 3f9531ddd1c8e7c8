/*
 * Asks a camera for its version information with command 0x5A and an empty payload, and returns
 * the reply string unchanged and unchecked.
 */
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    public class VersionInfoGetter
    {
        /// <summary>
        /// バージョン情報取得処理
        /// </summary>
        /// <param name="ip_">取得対象のIPアドレス</param> 
        public static string Exec(string ip_)
        {
            LogUtil.Info("バージョン情報取得処理実行。");
            LogUtil.Info($"バージョン情報取得処理対象機器:{ip_}");

            var ret = string.Empty;
            var buffer = new byte[0];
            // No timeout is passed, so whatever ExecuteCmd.Exec uses when the argument is omitted
            // applies.
            ret = ExecuteCmd.Exec(ip_, buffer, 0x5A);

            LogUtil.Info($"バージョン情報取得処理実行結果:{ret}");

            return ret;
        }
    }
}
