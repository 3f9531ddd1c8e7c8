/*
 * Packs brightness, saturation and contrast into one semicolon-separated text payload and sends it
 * with command code 41 and a 500 timeout. It throws CameraColorSettingError unless the reply
 * contains OK.
 */
using System.Text;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Exceptions;

namespace DTPlusCameraCommon.Command
{
    public class CameraColorSetupExecuter
    {
        private static readonly int Timeout = 500;

        /// <summary>
        /// カメラの色調整を設定する
        /// </summary>
        /// <param name="ip_"></param>
        /// <param name="brightness_"></param>
        /// <param name="saturation_"></param>
        /// <param name="contrast_"></param>
        public static void Exec(string ip_, string brightness_, string saturation_, string contrast_)
        {
            LogUtil.Debug("色調整値変更処理実行。");
            LogUtil.Debug(string.Format(@"色調整値変更処理対象{0}", ip_));

            //交信結果用
            string result = string.Empty;
            // The three values go in as given, with no validation, followed by a fixed trailing 0;
            // for example 50, 60 and 70 yield 50;60;70;0.
            string settingsColorValue = brightness_ + ";" + saturation_ + ";" + contrast_ + ";0";
            LogUtil.Debug("色調整設定値 = " + settingsColorValue);

            byte[] data = Encoding.UTF8.GetBytes(settingsColorValue);
            result = ExecuteCmd.Exec(ip_, data, 41, Timeout);
            LogUtil.Debug(string.Format(@"色調整値変更処理実行結果:{0}", result));

            // Any reply containing OK counts as success; anything else, including an empty reply,
            // throws.
            if (result.Contains("OK"))
            {
                LogUtil.Info("色調整値変更処理完了。");
            }
            else
            {
                LogUtil.Error("色調整値変更処理エラー。");
                throw new DTPlusCameraCommonException(DTPlusCameraCommonException.ExceptionCode.CameraColorSettingError);
            }
        }
    }

}
