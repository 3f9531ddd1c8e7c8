// Stand-in for FontAwesome.WPF (not served here), written from this program's calls only.
// It draws a plain glyph for each icon instead of the Font Awesome font.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
    /// <summary>
    /// アイコンの種類（このプログラムが使うもののみ）
    /// </summary>
    public enum FontAwesomeIcon
    {
        /// <summary>
        /// なし
        /// </summary>
        None,

        /// <summary>
        /// 目（パスワード表示切替）
        /// </summary>
        Eye
    }

    /// <summary>
    /// アイコンを文字で表示する要素（FontAwesome.WPF の代替）
    /// </summary>
    public class FontAwesome : TextBlock
    {
        /// <summary>
        /// Icon の依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(FontAwesomeIcon), typeof(FontAwesome),
                new PropertyMetadata(FontAwesomeIcon.None, OnIconChanged));

        /// <summary>
        /// 表示するアイコン
        /// </summary>
        public FontAwesomeIcon Icon
        {
            get { return (FontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        private static void OnIconChanged(DependencyObject obj_, DependencyPropertyChangedEventArgs e_)
        {
            ((FontAwesome)obj_).Text = (FontAwesomeIcon)e_.NewValue == FontAwesomeIcon.Eye ? "\u25C9" : "";
        }
    }
}
