/*
 * Code-behind for a WPF window; the constructor only builds its markup-defined layout.
 */
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// LicenseWindowView.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseWindowView : Window
    {
        public LicenseWindowView()
        {
            InitializeComponent();
        }
    }
}
