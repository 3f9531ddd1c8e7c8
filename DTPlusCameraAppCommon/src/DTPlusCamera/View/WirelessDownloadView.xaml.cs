/*
 * Code-behind for the download window: a column-header click goes to this window's own sort
 * helper, and when the helper yields a bound property name and a direction, the view model
 * re-sorts its file list.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DTPlusCameraAppCommon.View;

namespace DTPlusCamera.View
{
    /// <summary>
    /// WirelessDownloadView.xaml の相互作用ロジック
    /// </summary>
    public partial class WirelessDownloadView : Window
    {
        private readonly ListViewSortHelper _listViewSortHelper = new ListViewSortHelper();

        public WirelessDownloadView()
        {
            InitializeComponent();
        }

        private void ListViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            string sortByPropName;
            ListSortDirection direction;
            // Only clicks on columns with a bound display path return true; the data context must
            // be the download view model.
            if (_listViewSortHelper.HandleColumnHeaderClicked(e, out sortByPropName, out direction))
            {
                ((WirelessDownloadViewModel)DataContext).SortItems(sortByPropName, direction);
            }
        }
    }
}
