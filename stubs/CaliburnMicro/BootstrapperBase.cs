// Stand-in for Caliburn.Micro 3.x (not served here), written from this program's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// アプリケーション起動の基底クラス（Caliburn.Micro の代替）
    /// </summary>
    public abstract class BootstrapperBase
    {
        /// <summary>
        /// Application の起動イベントを使うかどうか
        /// </summary>
        private readonly bool _useApplication;

        /// <summary>
        /// 初期化済みかどうか
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="useApplication_">Application の起動イベントで OnStartup を呼ぶかどうか</param>
        protected BootstrapperBase(bool useApplication_ = true)
        {
            _useApplication = useApplication_;
        }

        /// <summary>
        /// ビューを探すアセンブリを選び、コンテナを構成し、起動イベントに OnStartup を結び付けます。
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }
            _isInitialized = true;
            WindowManager.ViewAssemblies = SelectAssemblies().ToList();
            if (_useApplication)
            {
                Application.Current.Startup += OnStartup;
            }
            Configure();
        }

        /// <summary>
        /// ビューとビューモデルを探すアセンブリを返します。
        /// </summary>
        protected abstract IEnumerable<Assembly> SelectAssemblies();

        /// <summary>
        /// コンテナを構成します。
        /// </summary>
        protected abstract void Configure();

        /// <summary>
        /// インスタンスを解決します。
        /// </summary>
        protected abstract object GetInstance(Type service, string key);

        /// <summary>
        /// 全てのインスタンスを解決します。
        /// </summary>
        protected abstract IEnumerable<object> GetAllInstances(Type service);

        /// <summary>
        /// インスタンスに依存性を注入します。
        /// </summary>
        protected abstract void BuildUp(object instance);

        /// <summary>
        /// アプリケーション起動時に呼ばれます。
        /// </summary>
        protected abstract void OnStartup(object sender, StartupEventArgs e);

        /// <summary>
        /// 型 TViewModel で解決したビューモデルをメインウィンドウとして表示します。
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>()
        {
            new WindowManager().ShowRootWindow(GetInstance(typeof(TViewModel), null));
        }
    }
}
