/*
 * Code-behind for a WPF window; the constructor only builds the layout defined in its markup.
 */
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// FrameRateSettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class FrameRateSettingsView : Window
    {
        public FrameRateSettingsView()
        {
            InitializeComponent();
        }
    }
}
