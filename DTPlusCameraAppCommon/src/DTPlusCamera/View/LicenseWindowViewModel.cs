/*
 * Builds one text for the license dialog by joining the third-party license texts in a fixed
 * order, each followed by a newline. Close only closes the screen.
 */
using System.Windows;

using Caliburn.Micro;
using DTPlusCameraCommon.Common.License;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCamera.View
{
	public class LicenseWindowViewModel : Screen, ILicenseWindowViewModel
	{
        private const string FormName = "ライセンス画面";

        /// <summary>
        /// プロパティ「ライセンスの文章」（バインド先：ライセンスの文章テキストボックス）
        /// </summary>
        /// <remarks>サードパーティのライセンスの文章を表す。</remarks>
        public string LicenseText { get; set; }

        // コンストラクタ
        public LicenseWindowViewModel()
        {
            // ログ
            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

            // サードパーティライセンスのセットアップ
            LicenseText = LicenseText + LicenseTextCaliburnMicro.Text + "\n";
            // Continues the chain begun on the previous line, where LicenseText was still null; C#
            // concatenation treats null as empty, so the text starts directly with the first
            // license.
            LicenseText = LicenseText + LicenseTextControlzEx.Text + "\n";
            LicenseText = LicenseText + LicenseTextDotNetZipcs.Text + "\n";
            LicenseText = LicenseText + LicenseTextFontAwesome.Text + "\n";
            LicenseText = LicenseText + LicenseTextFontAwesomeWPF.Text + "\n";
            LicenseText = LicenseText + LicenseTextMahAppsMetro.Text + "\n";
            LicenseText = LicenseText + LicenseTextMahAppsMetroIconPacksFontAwesome.Text + "\n";
            LicenseText = LicenseText + LicenseTextOffCrypto.Text + "\n";
            LicenseText = LicenseText + LicenseTextOpenCV.Text + "\n";
            LicenseText = LicenseText + LicenseTextQuickConverter.Text + "\n";
            LicenseText = LicenseText + LicenseTextFW.Text + "\n";
        }

        public void Close()
        {
            TryClose();
        }
    }
}
