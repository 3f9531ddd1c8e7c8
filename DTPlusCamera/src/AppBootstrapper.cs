/*
 * Configures Caliburn.Micro for the application. The constructor passes true to the base so the
 * bootstrapper hooks into the WPF Application, and Initialize then calls SelectAssemblies and
 * Configure. Configure fills a SimpleContainer, and the GetInstance, GetAllInstances and BuildUp
 * overrides forward every framework lookup to it. On startup the module list view model is
 * resolved through that container and shown as the root window.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;

using DTPlusCamera.View;
using DTPlusCameraAppCommon.View;

namespace DTPlusCamera
{
    /// <summary>
    /// アプリケーション起動用のベースストラップクラスです。
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {

        /// <summary>
        /// Object Containerのインスタンスです。
        /// </summary>
        private SimpleContainer container;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public AppBootstrapper()
            : base(true)
        {
            this.Initialize();
        }

        /// <summary>
        /// このアプリケーションのアセンブリ解決をします。
        /// </summary>
        /// <returns>当アプリケーションで利用するアセンブリリスト</returns>
        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            // Views and view models are located by convention only in these two assemblies;
            // Assembly.Load throws if the named assembly cannot be found, which aborts
            // initialization.
            return new[]
            {
                Assembly.GetExecutingAssembly(),
                Assembly.Load("FENLAVIA+CameraAppCommon"),
            };
        }

        /// <summary>
        /// ViewModelクラスをIOCコンテナ（Object Container）に登録します。
        /// </summary>
        protected override void Configure()
        {
            this.container = new SimpleContainer();

            // Each resolution of the window manager or event aggregator returns the same shared
            // instance.
            this.container
                .Singleton<IWindowManager, WindowManager>()
                .Singleton<IEventAggregator, EventAggregator>();

            // Registration for WirelessDownload Module
            {
                // PerRequest registrations create a new view model on each resolution, so every
                // request gets a fresh object.
                this.container
                    .PerRequest<IWirelessDownloadViewModel, WirelessDownloadViewModel>()
                    .PerRequest<ITimeConfigViewModel, TimeConfigViewModel>()

                    ;
            }

            //Registration for Hub Module
            {
                // IModuleListView is mapped to the view model class, not to a view; OnStartup
                // resolves this interface through DisplayRootViewFor, so startup depends on this
                // registration.
                this.container
                    .PerRequest<IModuleListView, DTPlusCameraAppCommon.View.ModuleListViewModel>();
            }
        }

        /// <summary>
        /// 対象インスタンスをIOCコンテナから解決します。
        /// </summary>
        /// <param name="service">取得対象のインスタンスの型</param>
        /// <param name="key">サービスキー</param>
        /// <returns>取得したインスタンス</returns>
        protected override object GetInstance(Type service, string key)
        {
            return this.container.GetInstance(service, key);
        }

        /// <summary>
        /// 対象型の全てのインスタンスを解決します。
        /// </summary>
        /// <param name="service">取得対象のインスタンスの型</param>
        /// <returns>取得したインスタンス</returns>
        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return this.container.GetAllInstances(service);
        }

        /// <summary>
        /// 依存性注入
        /// </summary>
        /// <param name="instance">依存性注入を実施する対象のインスタンス</param>
        protected override void BuildUp(object instance)
        {
            this.container.BuildUp(instance);
        }

        /// <summary>
        /// アプリケーション起動時処理
        /// </summary>
        /// <param name="sender">イベント発行者</param>
        /// <param name="e">スタートアップイベント引数</param>
        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Viewの登録
            this.DisplayRootViewFor<IModuleListView>();
        }
    }
}
