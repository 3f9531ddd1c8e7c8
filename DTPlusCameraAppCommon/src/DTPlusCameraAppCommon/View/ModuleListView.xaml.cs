/*
 * Ties the device menu's enabled state to a static EventControl notification. The constructor
 * subscribes, and each notification sets DeviceMenu.IsEnabled. OnClosed unsubscribes, because a
 * static event keeps a reference to every handler and would keep a closed window alive and
 * reacting.
 */
using System;
using System.Windows;
using DTPlusCameraCommon.Event;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// ModuleListView.xaml の相互作用ロジック
    /// </summary>
    public partial class ModuleListView : Window
    {
        public ModuleListView()
        {
            InitializeComponent();
            // 機器の選択・再検索で通知されるメニュー状態変化を、機器メニューの有効・無効に反映する。
            EventControl.OnSubThreadReceiveMenuEnableState += OnMenuEnableState;
        }

        /// <summary>
        /// 画面終了時に、静的イベントの購読を解除します。
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            EventControl.OnSubThreadReceiveMenuEnableState -= OnMenuEnableState;
            base.OnClosed(e);
        }

        /// <summary>
        /// メニュー状態変化イベントを受けて、機器メニューの有効・無効を切り替えます。
        /// </summary>
        private void OnMenuEnableState(object sender_, bool enable_)
        {
            // The event passes the new state directly, so true enables and false disables the
            // menu.
            DeviceMenu.IsEnabled = enable_;
        }
    }
}
