/*
 * WPF window code-behind that builds the XAML controls and then gives keyboard focus to
 * InputSSIDBox.
 */
namespace DTPlusCamera.View
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// WirelessSettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class WirelessSettingsView : Window
    {
        public WirelessSettingsView()
        {

            // Must run before the focus call, because it creates InputSSIDBox.
            InitializeComponent();

            // 入力エリアにフォーカスを持たせる。
            InputSSIDBox.Focus();

        }
    }
}
