/*
 * Asks the device at its current address ip_ to take settingsIP_ as its fixed IP, sending the new
 * address as UTF-8 text with command code 307; a reply without OK throws RliotError.
 */
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.IO.Ports;
using Newtonsoft.Json.Converters;

namespace DTPlusCameraCommon.Command
{
    public class ChangeFixedIPExecuter
    {
        /// <summary>
        /// 固定IPを変更する
        /// </summary>
        /// <param name="ip_">現在のIP</param>
        /// <param name="settingsIP_">設定するIP</param>
        public static void Exec(string ip_, string settingsIP_)
        {
            LogUtil.Info("固定IPの設定処理実行。");
            LogUtil.Info(string.Format(@"固定IPの設定処理対象 : {0} 設定するIP : {1}", ip_, settingsIP_));

            //交信結果用
            string result = string.Empty;
            // settingsIP_ is sent as given, with no format check here.
            byte[] data = Encoding.UTF8.GetBytes(settingsIP_);

            //交信依頼
            result = ExecuteCmd.Exec(ip_, data, 307);
            LogUtil.Debug(string.Format(@"固定IPの設定処理実行結果:{0}", result));

            // 固定IPの設定処理結果判定
            if (result.Contains("OK"))
            {
                LogUtil.Info("固定IPの設定処理完了。");
            }
            else
            {
                LogUtil.Error("固定IPの設定処理エラー。");
                // The failure code is RliotError rather than a setting-specific one, so callers
                // must match on that.
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.RliotError);
            }
        }
    }

}
