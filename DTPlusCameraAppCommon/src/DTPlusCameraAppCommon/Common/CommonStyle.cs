using System;
using System.Windows;

namespace DTPlusCameraCommon
{
    /// <summary>
    /// 画面共通のスタイル（CommonStyle.xaml）をアプリケーションに読み込みます。
    /// </summary>
    public static class CommonStyle
    {
        /// <summary>
        /// 共通スタイルをアプリケーションのリソースに追加します。
        /// </summary>
        public static void InitializeComponent()
        {
            var styles = (ResourceDictionary)Application.LoadComponent(
                new Uri("/FENLAVIA+CameraAppCommon;component/src/dtpluscameraappcommon/common/commonstyle.xaml", UriKind.Relative));
            Application.Current.Resources.MergedDictionaries.Add(styles);
        }
    }
}
