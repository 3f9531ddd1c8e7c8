/*
 * Code-behind for a progress window whose constructor only loads the XAML-defined content, so its
 * layout and any bindings are defined in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using SC = System.ComponentModel;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// ProgressWindowView.xaml の相互作用ロジック
    /// </summary>
    public partial class ProgressWindowView : Window
    {
        #region 初期化処理
        // --------------------------------------------------------
        // 初期化処理
        // --------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ProgressWindowView()
        {
            InitializeComponent();
        }
        
        #endregion
    }
}
