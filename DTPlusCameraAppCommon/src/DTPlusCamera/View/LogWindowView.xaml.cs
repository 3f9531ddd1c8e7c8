/*
 * Code-behind for a WPF window whose constructor only builds its markup layout.
 */
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// LogWindowView.xaml の相互作用ロジック
    /// </summary>
    public partial class LogWindowView : Window
    {
        public LogWindowView()
        {
            InitializeComponent();
        }
    }
}
