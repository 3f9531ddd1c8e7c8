/*
 * Delivers firmware upgrade events from worker threads to subscribers on the UI thread. It uses
 * its own static Dispatcher, separate from EventControl's, which must be set before any
 * notification.
 */
using DTPlusCameraCommon.Common.Exceptions;
using DTPlusCameraCommon.Common.Log;
using System.Windows.Threading;

namespace DTPlusCameraCommon.Event
{
    /// <summary>
    /// 同期用UIスレッドのDispatcherを使用した、Delegate発行をしみ効率化するためのイベント制御クラス。
    /// UIスレッド以外から同期インベントハンドラーを呼び出し側で発生する処理のイベントハンドラを呼び出すと、
    /// 購読先でUIスレッドの監視が必要になる。そのため、予めスレッドから登録する機会のあるスレッドを
    /// Invoke()メソッドでイベントハンドラを呼び出しても正しく動作するように、
    /// 同期用UIスレッドのDispatcherを使用して、当該スレッドのView表示スレッドでイベントを実行させるようにする。
    /// </summary>
    public class UpgradeEventControl
    {
        public static Dispatcher UIThreadDispatcher { get; set; } = null;

        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SubThreadRunningUpgradeEventHandler(object sender, UpgradeEventArgs e);

        public static event SubThreadRunningUpgradeEventHandler OnSubThreadUpgradeEvent;

        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal static void NotifyEventFirmwareUpgradeProgress(object sender, UpgradeEventArgs e)
        {
            // 購読先が無い場合は通知しない
            var handler = OnSubThreadUpgradeEvent;
            // Copying the event to a local first means an unsubscribe on another thread between
            // the check and the call cannot leave a null delegate to invoke.
            if (handler != null)
            {
                // Invoke blocks until the subscribers finish. With no try here, their exceptions,
                // and a NullReferenceException when no dispatcher is set, reach the caller.
                UIThreadDispatcher.Invoke(handler, sender, e);
            }
        }
    }
}
