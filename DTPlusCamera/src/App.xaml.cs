/*
 * Starts the Hub-mode desktop process. Main sets the folder and settings paths, gets the shared
 * window message ids and keeps the first command-line argument as the raw file path. It then loads
 * configuration, logging and the WipModuleManager inside one try block. A failure there is logged,
 * shown to the user and ends Main before any WPF Application exists; otherwise an App is built and
 * run. The App constructor sets the shared application mode and routes unhandled exceptions to
 * UnhandledExceptionHelper, so those handlers are attached only after initialization has
 * succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using DTPlusCameraAppCommon;
using DTPlusCameraAppCommon.Common;
using DTPlusCameraCommon;
using DTPlusCameraCommon.Common.Config;
using DTPlusCameraCommon.Common.Log;
using DTPlusCameraCommon.Common.Message;
using DTPlusCameraCommon.Data;


namespace DTPlusCamera
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// RegisterWindowMessage returns the same nonzero message id for the same string in every
        /// process on the system, or zero on failure, which lets separate processes agree on
        /// message numbers.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            AppCommon.AppMode = AppMode.Hub;
            // Dispatcher exceptions cover the UI thread, the task event covers faulted tasks whose
            // exceptions were never observed, and the AppDomain event reports exceptions from any
            // other thread.
            this.DispatcherUnhandledException += UnhandledExceptionHelper.App_DispatcherUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += UnhandledExceptionHelper.TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHelper.CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// アプリケーション構成を初期化します
        /// </summary>
        /// <param name="sender">イベント発行者</param>
        /// <param name="e">スタートアップイベント引数</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LogUtil.Info("Application_Startup 実行。");
            DTPlusCameraCommon.CommonStyle.InitializeComponent();
        }

        /// <summary>
        /// 終了時イベントです。
        /// </summary>
        /// <param name="sender">終了イベント発行者</param>
        /// <param name="e">終了イベント引数</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        /// <summary>
        /// エントリポイントです。
        /// </summary>
        /// <param name="args">起動時パラメータ</param>
        [STAThread]
        public static void Main(string[] args)
        {
            // 共通フォルダパス・ファイルパス、補助ファイルパスの設定
            AppConfigDefines.AppInstallDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            AppConfigDefines.AppOutputDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            AppConfigDefines.SettingsFilePath = AppConfigDefines.MakeAppDataPath(@"settings\Settings.xml");

            // データ送受信を行うウィンドウメッセージのメッセージ名を登録してコードで利用する値を更新する
            AppConfigDefines.WM_DTX_SYNC_TO_TIME = RegisterWindowMessage(AppConfigDefines.WM_DTX_STR);
            AppConfigDefines.WM_DTX_SYNC_TO_TRACE = RegisterWindowMessage(AppConfigDefines.WM_DTX_STR_MEASURE);
            AppConfigDefines.WM_DTX_CHECK_LOADED_REPORT = RegisterWindowMessage(AppConfigDefines.WM_DTX_STR_CHECK_LOADED_REPORT);

            // Hub起動モード時は、パラメータ格納用フィールドの値を更新する
            if (1 <= args.Length)
            {
                // Only the first argument is kept and further arguments are ignored; with no
                // arguments the field keeps whatever value it already had.
                AppConfigDefines.RawFilePathForHubMode = args[0];
            }

            // LogUtilの初期化
            LogDefines.OuputDir = AppConfigDefines.MakeAppDataPath(@"Logs");
            LogDefines.FileName = "FENLAVIA+Camera";
            try
            {
                // A true result only clears IsFirstStartProcess; startup continues either way.
                if (AppConfig.CheckMultipleRunning("FENLAVIA+Camera"))
                {
                    AppConfigDefines.IsFirstStartProcess = false;
                }

                AppConfig.Init(AppConfigDefines.SettingsFilePath);

                LogUtil.InitAsync(
                    LogDefines.OuputDir,
                    LogDefines.FileName,
                    LogDefines.TotalFilesMaxSize,
                    LogDefines.FileMaxSize);

                LogUtil.Info("アプリケーションを開始します。");
                if (AppConfigDefines.IsHubMode)
                {
                    LogUtil.Info("Hub起動モードで起動します。 再生対象ディレクトリ:" + AppConfigDefines.RawFilePathForHubMode +
                                 ", args[0] : " + args[0]);
                }

                WipModuleManager.Init();
            }
            catch (Exception ex)
            {
                // Errors from any step above, including settings loading and module
                // initialization, end startup here; no App is created, so the unhandled-exception
                // handlers are never attached.
                LogUtil.Error("初期化処理中にエラーが発生しました。", ex);

                MsgUtil.ShowErrorMessage("アプリケーション起動時の処理中にエラーが発生したため、アプリケーションを終了します。");
                return; // アプリケーションを終了する
            }

            // アプリケーションの起動
            var app = new App();
            app.InitializeComponent();
            // Run blocks on the WPF message loop until the application shuts down, after which
            // Main returns.
            app.Run();
        }

    }
}
