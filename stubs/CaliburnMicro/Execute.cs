// Stand-in for Caliburn.Micro 3.x (not served here), written from this program's calls only.
using System;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// UI スレッドでの実行（Caliburn.Micro の代替）
    /// </summary>
    public static class Execute
    {
        /// <summary>
        /// 処理を UI スレッドで実行し、終わるまで待ちます。
        /// </summary>
        /// <param name="action_">実行する処理</param>
        public static void OnUIThread(Action action_)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action_();
            }
            else
            {
                dispatcher.Invoke(action_);
            }
        }
    }
}
