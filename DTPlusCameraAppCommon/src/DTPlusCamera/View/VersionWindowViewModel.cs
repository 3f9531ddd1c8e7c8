using System;
using System.Reflection;
using System.Windows;

using Caliburn.Micro;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCamera.View
{
	public class VersionWindowViewModel : Screen, IVersionWindowViewModel
	{
        private const string FormName = "バージョン画面";

        /// <summary>
        /// プロパティ「バージョンの文章」（バインド先：バージョンの文章テキストボックス）
        /// </summary>
        /// <remarks>アプリケーションのソフトウェアバージョンを表す。</remarks>
        public string VersionText { get; private set; }
        /// <summary>
        /// プロパティ「著作権の文章」（バインド先：著作権の文章テキストボックス）
        /// </summary>
        /// <remarks>アプリケーションの著作権の文章を表す。</remarks>
        public string CopyrightText { get; private set; }

        // コンストラクタ
        public VersionWindowViewModel()
        {
            // ログ
            LogUtil.Info(FormName, "コンストラクタ", "画面表示。");

            // バージョンのセットアップ
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // The version is read from the file of the executing assembly, so it reflects this
            // assembly rather than necessarily the entry executable.
            VersionText = "FENLAVIA+Camera v" + info.ProductVersion;
            AssemblyCopyrightAttribute attribute = (AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            CopyrightText = attribute.Copyright;
        }

        public void Close()
        {
            TryClose();
        }
    }
}
