/*
 * Formats the device's SD card by sending SDCardFormat with an empty payload and a 300-second
 * timeout, the longest used among these commands. The reply must match exactly: "FORMATOK" returns
 * Success, "SDCARD_NOT_PRESENT" throws DTPlusCameraCommonException with SDCardNotExistError, and
 * any other text throws SDCardFormatError. Callers therefore learn every outcome other than
 * success through exceptions. The constructor is private, so the class is used only through the
 * static Exec.
 */
using System;
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Command
{
    /// <summary>
    /// SDカードフォーマット実行クラス
    /// </summary>
    public class SDCardFormatter
    {
        #region データ構造

        #region events / delegates / enums

        /// <summary>
        /// フォーマット実行結果
        /// </summary>
        public enum FormatResult
        {
            Success,
            NotExistCard,
            Error,
            Untreated,
        }

        #endregion

        #endregion

        #region メンバ変数

        //###################################
        /// SDカードフォーマットにかかる模様　
        /// カメラ単体で確認した場合は12秒前後であったが
        /// システムで動かすと200秒以上掛かり
        /// Timeoutを引き上げ
        //###################################
        private static readonly int Timeout = 300 * 1000;

        #endregion


        #region メソッド

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private SDCardFormatter() { }

        #endregion

        #region 外部からのアクセス向け

        /// <summary>
        /// 実行
        /// </summary>
        /// <param name="ip_">SDカードフォーマット実行対象IP</param>
        /// <returns>成否</returns>
        public static FormatResult Exec(string ip_)
        {
            LogUtil.Info("SDカードフォーマット実行。");
            LogUtil.Info(string.Format("SDカードフォーマット対象:{0}", ip_));
            string retStr = string.Empty;


            byte[] payload= new byte[0];
            retStr = ExecuteCmd.Exec(ip_, payload, (short)ComInfoTable.SDCardFormat, Timeout);
            LogUtil.Debug(string.Format("SDカードフォーマット実行結果:{0}", retStr));

            // Exact comparisons, unlike the substring "OK" test used by several other commands, so
            // any extra text around the reply is treated as an error.
            if (retStr.Equals("FORMATOK"))
            {
                LogUtil.Info("SDカードフォーマット完了。");
                return FormatResult.Success;
            }
            else if (retStr.Equals("SDCARD_NOT_PRESENT"))
            {
                LogUtil.Info("SDカードフォーマットがありません。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.SDCardNotExistError);
            }
            else
            {
                LogUtil.Error("SDカードフォーマットエラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.SDCardFormatError);
            }
        }

        #endregion
        #endregion


    }
}
