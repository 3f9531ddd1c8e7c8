/*
 * Fetches the device log with LogOutput, using an empty payload and the 30-second default timeout,
 * and reshapes the reply into plain text. Escaped line breaks and slashes are unescaped and a
 * leading data prefix is removed. Everything after the last line break is then cut.
 */
using System;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    ///  ログ取得クラス
    /// </summary>
    public class LogMessageGetter
    {
        #region メソッド

        #region 公開メソッド

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">ログ取得対象IP</param>
        /// <returns>ログ文字列</returns>
        public static string Exec(string ip_)
        {
            LogUtil.Info(string.Format("ログ取得処理実行。"));
            LogUtil.Info(string.Format("ログ取得処理対象IP:{0}", ip_));
            string retStr = string.Empty;

            byte[] payload = new byte[] { };
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.LogOutput);

            // Replaces the two-character sequence backslash-n with CRLF, not real line feeds.
            retStr = retStr.Replace(@"\n", "\r\n");         // 改行コードを置き換え。
            retStr = retStr.Replace(@"\/", "/");            // エスケープされたスラッシュを置き換え。
            retStr = retStr.Replace(@"{ ""data"": """, ""); // 先頭の使用しない文字列を削除。
            
            // 末尾がJSONフォーマットになっている場合があるので、最終行を削る。
            retStr = retStr.Substring(0, retStr.LastIndexOf('\n') + 1);

            // The text was cut just after its last line feed. When the reply has no escaped line
            // breaks, LastIndexOf returns -1 and the result is an empty string.
            LogUtil.Debug(string.Format("ログ取得処理実行結果:{0}", retStr));

            return retStr;
        }
        #endregion
        #endregion
    }
}
