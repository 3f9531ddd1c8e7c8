/*
 * Defines a name-and-value pair type and the recorded-data window. The window passes each column
 * header click to a sort helper, and when the helper returns a property name and direction it
 * calls the view model's SortItems. That method sorts every loaded file, not just the page on
 * screen.
 */
#region

using System.ComponentModel;
using System.Windows;

#endregion

namespace DTPlusCameraAppCommon.View
{
    public class PropertyItem
    {
        #region

        public PropertyItem(string propertyName_, string propertyValue_)
        {
            PropertyName = propertyName_;
            PropertyValue = propertyValue_;
        }

        #endregion

        #region

        /// <summary>
        ///     プロパティ名
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        ///     プロパティ名に対する値
        /// </summary>
        public string PropertyValue { get; set; }

        #endregion
    }

    /// <summary>
    ///     録画データ保存画面
    /// </summary>
    public partial class SaveRecordDataView : Window
    {
        private ListViewSortHelper _listViewSortHelper = new ListViewSortHelper();

        public SaveRecordDataView()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     一覧のヘッダークリック
        /// </summary>
        private void ListViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            string propName;
            ListSortDirection direction;
            // The cast needs DataContext to be a SaveRecordDataViewModel; when the helper returns
            // false, nothing is sorted.
            if (_listViewSortHelper.HandleColumnHeaderClicked(e, out propName, out direction))
            {
                ((SaveRecordDataViewModel)DataContext).SortItems(propName, direction);
            }
        }
    }
}
