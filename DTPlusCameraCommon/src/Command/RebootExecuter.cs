/*
 * Asks the device to reboot by sending CmdReboot with an empty payload and the 30-second default
 * timeout. A reply containing "OK" is success; otherwise it logs and throws
 * DTPlusCameraCommonException with RebootError. Connection errors from ExecuteCmd propagate
 * unchanged.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// リブート処理クラス
    /// </summary>
    public class RebootExecuter
    {
        #region メソッド

        #region 外部からのアクセス向け

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">リブート処理対象IP</param>
        public static void Exec(string ip_)
        {
            LogUtil.Info("リブート処理実行。");

            LogUtil.Info(string.Format("リブート処理実行:{0}", ip_));
            string retStr = string.Empty;

            byte[] payload = new byte[0];
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.CmdReboot);
            LogUtil.Info(string.Format("リブート処理実行結果:{0}", retStr));

            // リブート処理中
            if (retStr.Contains("OK"))
            {
                LogUtil.Info("リブート処理完了。");
            }
            else
            {
                LogUtil.Error("リブート処理エラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.RebootError);
            }
        }
        #endregion
        #endregion
    }
}
