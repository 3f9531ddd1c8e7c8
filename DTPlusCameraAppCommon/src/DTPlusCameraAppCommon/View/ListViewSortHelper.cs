/*
 * Turns column-header clicks in a WPF GridView into a property name and a sort direction, and
 * offers a natural string comparison for the sort itself. Each instance remembers the last clicked
 * header and its direction, so every list view needs its own helper for the direction to toggle.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// ListViewをクリックされたときにソートを行うロジックを補助的に呼び出します。
    /// </summary>
    public class ListViewSortHelper
    {
        /// <summary>
        /// Kept between clicks: clicking the same header again flips the direction, and a different
        /// header starts ascending.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;

        /// <summary>
        /// ListViewがクリックされたときのハンドル処理を行います。
        /// </summary>
        /// <param name="e"></param>
        /// <param name="outSortByPropName"></param>
        /// <param name="outDirection"></param>
        /// <returns></returns>
        public bool HandleColumnHeaderClicked(RoutedEventArgs e, out string outSortByPropName, out ListSortDirection outDirection)
        {
            outSortByPropName = string.Empty;
            outDirection = ListSortDirection.Descending;

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            // The padding header is the empty area to the right of the last column and is ignored.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;

                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    direction = _lastDirection == ListSortDirection.Ascending
                        ? ListSortDirection.Descending
                        : ListSortDirection.Ascending;
                }

                // Stored even when the column has no usable binding and false is returned.
                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;

                // Only columns that use DisplayMemberBinding give a property name; the binding
                // path is returned as it is, for example "FileName".
                Binding binding = headerClicked.Column.DisplayMemberBinding as Binding;
                if (binding != null && binding.Path.Path != null)
                {
                    outSortByPropName = binding.Path.Path;
                    outDirection = direction;

                    return true;
                }
            }
            return false;
        }


    
        /// <summary>
        /// 文字列比較判定。
        /// 数字部分は数値比較する。
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string x, string y);

        /// <summary>
        /// Calls the Windows shell function StrCmpLogicalW, which compares runs of digits by
        /// numeric value, so "file2" sorts before "file10"; the result is negative, zero or
        /// positive, as with other comparers.
        /// </summary>
        public static int CompareLogicalString(string x, string y)
        {
            return StrCmpLogicalW(x, y);
        }
    }
}
