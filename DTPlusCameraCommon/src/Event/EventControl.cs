/*
 * Relays notifications from worker threads to WPF subscribers on the UI thread through one shared
 * static Dispatcher. UIThreadDispatcher must be set before any notifier runs; otherwise the call
 * fails with a null reference that each notifier's catch logs and swallows. The module-detection
 * notifier waits for its subscribers with Invoke. The video, cursor, streaming-error and menu
 * notifiers queue work with InvokeAsync and return at once. No notifier rethrows, so a failed
 * delivery shows up only in the log.
 */
using DTPlusCameraCommon.Common.Log;
using System;
using System.Windows.Threading;

namespace DTPlusCameraCommon.Event
{
    /// <summary>
    /// WPFのコードビハインドで非同期処理のイベント処理が呼ばれる際に、
    /// UIスレッド内でのイベント発行が必要になるためのイベント制御クラス。
    /// </summary>
    public static class EventControl
    {
        /// <summary>同期用UIスレッドのDispatcher</summary>
        public static Dispatcher UIThreadDispatcher { get; set; } = null;

        #region イベント制御
        /// <summary>
        /// スレッド外から車載器データ受信を通知する際に使用するイベントハンドラー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SubThreadRunningEventHandler(object sender, DetectEventArgs e);

        /// <summary>
        /// 統合データ取得時のイベントハンドラ
        /// </summary>
        public static event SubThreadRunningEventHandler OnSubThreaDetectWillp;

        /// <summary>
        /// Invoke blocks the caller until the UI thread has run the subscribers, so exceptions they
        /// throw come back here and are logged rather than propagated. The event delegate is passed
        /// as it stands when this method is called.
        /// </summary>
        internal static void NotifyEventConnectModules(object sender, DetectEventArgs e)
        {
            try
            {
                UIThreadDispatcher.Invoke(OnSubThreaDetectWillp, sender, e);
            }
            catch (Exception ex)
            {
                LogUtil.Error("DBOX+Cameraモジュール接続通知時に、エラーが発生しました。", ex);
            }
        }
        #endregion

        #region イベント制御
        /// <summary>
        /// スレッド外から映像データ受信を通知する際に使用するイベントハンドラー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SubThreadRunningMjegEventHandler(object sender, H264EventArgs e);

        /// <summary>
        /// 映像データ取得時のイベントハンドラ
        /// </summary>
        public static event SubThreadRunningMjegEventHandler OnSubThreaRecievVideoData;


        internal static void NotifyEventRecieveVideo(object sender, H264EventArgs e)
        {
            try
            {
                // InvokeAsync only queues the call. The event is read when the queued lambda runs
                // on the UI thread, and a subscriber's exception is raised there, outside this
                // try, which covers only the queuing.
                UIThreadDispatcher.InvokeAsync(() =>
                {
                    OnSubThreaRecievVideoData?.Invoke(sender, e);
                });
            }
            catch (Exception ex)
            {
                LogUtil.Error("ビデオデータ取得イベント通知時に、エラーが発生しました。", ex);
            }
        }
        #endregion

        #region カーソル状態変化イベント

        /// <summary>
        /// スレッド外からカーソル状態変化を通知する際に使用するイベントハンドラー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SubThreadRunningCursorEventHandler(object sender, bool e);

        /// <summary>
        /// カーソル状態変化時のイベントハンドラ
        /// </summary>
        public static event SubThreadRunningCursorEventHandler OnSubThreadReceiveCursorState;

        /// <summary>
        /// Public, like the streaming-error and menu notifiers, unlike the internal module and
        /// video ones, so code outside this assembly can raise it.
        /// </summary>
        public static void NotifyEventRecieveCursor(object sender, bool e)
        {
            try
            {
                // Queued like the video notifier, and the caller does not wait. Several changes
                // sent in quick succession run on the UI thread in the order they were queued.
                UIThreadDispatcher.InvokeAsync(() =>
                {
                    OnSubThreadReceiveCursorState?.Invoke(sender, e);
                });
            }
            catch (Exception ex)
            {
                LogUtil.Error("カーソル状態変化イベント通知時に、エラーが発生しました。", ex);
            }
        }
        #endregion

        #region ストリーミング受信エラーイベント
        /// <summary>
        /// 映像データのストリーミング受信でエラーが発生した場合のイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        public delegate void SubThreadRunninStreamingErrorEventHandler(object sender);

        /// <summary>
        /// ストリーミング受信エラー発生時のイベントハンドラ
        /// </summary>
        public static event SubThreadRunninStreamingErrorEventHandler OnSubThreadReceiveStreamingError;


        public static void NotifyEventRecieveStreamingError(object sender)
        {
            try
            {
                // Queued like the other asynchronous notifiers. If there are no subscribers when
                // it runs, the ?. call does nothing.
                UIThreadDispatcher.InvokeAsync(() =>
                {
                    OnSubThreadReceiveStreamingError?.Invoke(sender);
                });
            }
            catch (Exception ex)
            {
                LogUtil.Error("エラーイベント通知時に、エラーが発生しました。", ex);
            }
        }
        #endregion

        #region メニュー状態変化イベント

        /// <summary>
        /// スレッド外からメニュー状態変化を通知する際に使用するイベントハンドラー
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void SubThreadRunningMenuEnableEventHandler(object sender, bool e);

        /// <summary>
        /// メニュー状態変化時のイベントハンドラ
        /// </summary>
        public static event SubThreadRunningMenuEnableEventHandler OnSubThreadReceiveMenuEnableState;

        public static void NotifyEventRecieveMenuEnable(object sender, bool e)
        {
            try
            {
                UIThreadDispatcher.InvokeAsync(() =>
                {
                    OnSubThreadReceiveMenuEnableState?.Invoke(sender, e);
                });
            }
            catch (Exception ex)
            {
                LogUtil.Error("メニュー状態変化イベント通知時に、エラーが発生しました。", ex);
            }
        }
        #endregion
    }
}
