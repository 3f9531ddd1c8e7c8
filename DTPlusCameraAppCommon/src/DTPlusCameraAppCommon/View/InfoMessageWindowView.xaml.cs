/*
 * Code-behind for a WPF window; the constructor only builds its markup-defined layout.
 */
using System.Windows;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// InfoMessageWindowView.xaml の相互作用ロジック
    /// </summary>
    public partial class InfoMessageWindowView : Window
    {
        public InfoMessageWindowView()
        {
            InitializeComponent();
        }
    }
}
