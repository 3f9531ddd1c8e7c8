/*
 * Finds every running process whose name contains "DT+", other than this one. It sends each such
 * process's main window the WM_DTX_SYNC_TO_TIME message from AppConfigDefines, carrying the
 * caller's wParam and lParam. Each send runs in its own thread-pool task, so SendWndMsg returns at
 * once and the results are only logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.Common.WndMsg
{
    public static class WndMsgUtil
    {
        /// <summary>
        /// Owner object for the HandleRef wrappers. HandleRef keeps it reachable for the duration
        /// of each native call.
        /// </summary>
        private static object WndMsgObj = new object();

        /// <summary>
        /// ウィンドウのハンドルが取得できる
        /// 取得方法はWin32 API の FindWindow API を使用する
        /// </summary>
        /// <param name="lpClassName">クラス名を指定する場合は指定</param>
        /// <param name="lpWindowName">ウィンドウの名前を指定する場合は指定</param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        public extern static int FindWindow(String lpClassName, String lpWindowName);

        /// <summary>
        /// 指定したウィンドウにメッセージ送信する
        /// 対象はDT+Systenにしか送信しない
        /// 送信方法はWin32APIのSendMessageAPIを使用して、システムプロセスにメッセージを送る
        /// </summary>
        /// <param name="wp">送信するwParam</param>
        /// <param name="lp">送信するlParam</param>
        public static void SendWndMsg(long wp, long lp)
        {
            List<IntPtr> hwnds = FetchDTPWhndList();
            foreach (var hwnd in hwnds)
            {
                // SendMessage waits until the target window has handled the message, so running it
                // in a task keeps a slow window from blocking the caller. The order of delivery
                // between windows is not fixed.
                Task.Run(() =>
                {
                    // The returned value is whatever the receiving window procedure returns for
                    // this message.
                    int ret = SendMessage(new HandleRef(WndMsgObj, hwnd), AppConfigDefines.WM_DTX_SYNC_TO_TIME, wp, lp);
                    LogUtil.Info(string.Format("Window Handle:{0}", hwnd));
                    LogUtil.Info(string.Format("Window Messageの送信結果:{0}", ret));
                });
            }
        }

        /// <summary>
        /// DT+Systemと名前がついてるプロセスのハンドルを取得する
        /// このプロセスからしか送信しない
        /// </summary>
        /// <returns>プロセスのハンドル</returns>
        private static List<IntPtr> FetchDTPWhndList()
        {
            List<IntPtr> hList = new List<IntPtr>();
            foreach (Process p in Process.GetProcesses())
            {
                LogUtil.Debug(p.ProcessName);
                LogUtil.Debug(p.MainWindowHandle.ToString());
                LogUtil.Debug(p.MainWindowTitle);
                // Idチェックはこのプロセスを除くための認識。実測では多分必要ない。
                if (p.ProcessName.Contains("DT+") && p.Id != Process.GetCurrentProcess().Id)
                {
                    LogUtil.Info("対象プロセス : " + p.ProcessName + " --- " + p.Id);
                    LogUtil.Info("MainWindowHandle : " + p.MainWindowHandle.ToString());
                    LogUtil.Info("HandleCount : " + p.HandleCount.ToString());
                    // Refresh drops the cached process data so MainWindowHandle is read again. A
                    // process without a main window yields IntPtr.Zero, which is added like any
                    // other handle.
                    p.Refresh();
                    hList.Add(p.MainWindowHandle);
                }
            }
            return hList;
        }

        /// <summary>
        /// 送信したウィンドウメッセージをOSに認識させる
        /// </summary>
        /// <param name="hWnd">送信先のウィンドウハンドル</param>
        /// <param name="Msg">送信するWin32API のウィンドウメッセージ</param>
        /// <param name="wParam">送信するwParam</param>
        /// <param name="lParam">送信するlParam</param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        public extern static int SendMessage(HandleRef hWnd, UInt32 Msg, Int64 wParam, Int64 lParam);
    }
}
