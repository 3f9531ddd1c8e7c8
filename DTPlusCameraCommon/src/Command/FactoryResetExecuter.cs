/*
 * Asks the device to reset to factory state by sending CmdFactoryReset with an empty payload and
 * the 30-second default timeout. A reply containing "OK" anywhere counts as success; any other
 * reply is logged and raised as DTPlusCameraCommonException with FactoryResetError. Connection and
 * read errors from ExecuteCmd propagate unchanged.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// カメラ初期化処理クラス
    /// </summary>
    public class FactoryResetExecuter
    {
        #region メソッド

        #region 公開メソッド

        /// <summary>
        /// カメラ初期化実行
        /// </summary>
        /// <param name="ip_">カメラのIP</param>
        public static void Exec(string ip_)
        {
            LogUtil.Info("カメラ初期化処理実行。");

            LogUtil.Info(string.Format("カメラ初期化処理実行:{0}", ip_));
            string retStr = string.Empty;

            // The command takes no arguments, so the packet carries only the header and command
            // number.
            byte[] payload = new byte[0];

            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.CmdFactoryReset);
            LogUtil.Info(string.Format("カメラ初期化処理実行結果:{0}", retStr));

            // 物理初期化処理完了
            if (retStr.Contains("OK"))
            {
                LogUtil.Info("カメラ初期化処理完了。");
            }
            else
            {
                LogUtil.Error("カメラ初期化処理エラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.FactoryResetError);
            }
        }
        #endregion
        #endregion
    }
}
