/*
 * Sets up the time window; when the RTCTimeDisplayEnabled setting parses as false, it hides the
 * RTC time row and gives the two remaining rows a margin of 4 horizontally and 8 vertically.
 */
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Command;
using System.Windows;

namespace DTPlusCamera.View
{
    /// <summary>
    /// TimeConfigView.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeConfigView : Window
    {
        public TimeConfigView()
        {
            InitializeComponent();
            if (!bool.Parse(AppConfig.Values.RTCTimeDisplayEnabled))
            {
                RTCTimeGrid.Visibility = Visibility.Collapsed;
                WindowsTimeGrid.Margin = new Thickness(4, 8, 4, 8);
                DeviceTimeGrid.Margin = new Thickness(4, 8, 4, 8);
            }
        }
    }
}
