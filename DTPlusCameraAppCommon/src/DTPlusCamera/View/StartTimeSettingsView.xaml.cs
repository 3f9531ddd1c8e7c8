/*
 * Code-behind for a WPF window; the constructor only builds the layout defined in its markup.
 */
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// StartTimeSettingsView.xaml の相互作用ロジック
    /// </summary>
    public partial class StartTimeSettingsView : Window
    {
        public StartTimeSettingsView()
        {
            InitializeComponent();
        }
    }
}
