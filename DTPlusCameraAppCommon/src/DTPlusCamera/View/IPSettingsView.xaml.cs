/*
 * Code-behind for a WPF window; the constructor only builds its markup-defined layout.
 */
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// IPSettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class IPSettingsView : Window
    {
        public IPSettingsView()
        {
            InitializeComponent();
        }
    }
}
