/*
 * Reads a binary file whole and sends its bytes as the payload of command code 7 to the device at
 * ip_, throwing AESSettingsError unless the reply contains OK.
 */
using System.IO;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Command
{
    public static class ChangeCryptoExecuter
    {
        /// <summary>
        /// AES情報ファイルを変更する
        /// </summary>
        /// <param name="ip_"></param>
        /// <param name="datPath_"></param>
        public static void Exec(string ip_, string datPath_)
        {
            LogUtil.Info("AES設定値変更処理実行。");
            LogUtil.Info(string.Format(@"AES設定値変更処理対象IP:{0}", ip_));

            //交信結果用
            string result = string.Empty;
            byte[] data = new byte[0];

            // バイナリファイル読み込み
            using (var fs = new FileStream(datPath_, FileMode.Open, FileAccess.Read))
            {
                // The buffer is sized from the file length, so the whole file is sent as is; a
                // missing file makes the FileStream constructor throw before any request.
                data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
            }

            //交信依頼
            result = ExecuteCmd.Exec(ip_, data, 7);
            // No timeout is given here, so ExecuteCmd.Exec's behaviour without one applies.
            LogUtil.Debug(string.Format(@"処理実行結果:{0}", result));

            // AES設定値変更リクエスト結果判定
            if (result.Contains("OK"))
            {
                LogUtil.Info("AES設定値変更処理完了。");
            }
            else
            {
                LogUtil.Error("AES設定値変更処理エラー。");
                throw new DTPlusCameraCommonException(
                    DTPlusCameraCommonException.ExceptionCode.AESSettingsError);
            }

            LogUtil.Info("AES設定値変更処理完了。");
        }
    }
}
