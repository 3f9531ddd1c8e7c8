/*
 * Code-behind for a WPF window; the constructor only builds the layout defined in its markup.
 */
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// CameraColorSettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class CameraColorSettingsView : Window
    {
        public CameraColorSettingsView()
        {
            InitializeComponent();
        }
    }
}
