// Stand-in for Caliburn.Micro 3.x (not served here), written from this program's calls only.
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// ウィンドウに表示される画面のビューモデル基底クラス（Caliburn.Micro の代替）
    /// </summary>
    public class Screen : PropertyChangedBase
    {
        /// <summary>
        /// 表示中のウィンドウ（閉じた後は null）
        /// </summary>
        private Window _window;

        /// <summary>
        /// モーダル表示かどうか
        /// </summary>
        private bool _isDialog;

        /// <summary>
        /// 初期化済みかどうか
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// 初回の表示時に一度だけ呼ばれます。
        /// </summary>
        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// 表示時に呼ばれます。
        /// </summary>
        protected virtual void OnActivate()
        {
        }

        /// <summary>
        /// 非表示時に呼ばれます。
        /// </summary>
        /// <param name="close">閉じられたかどうか</param>
        protected virtual void OnDeactivate(bool close)
        {
        }

        /// <summary>
        /// 画面のウィンドウを閉じます。モーダル表示で結果を指定した場合は、それをダイアログ結果とします。
        /// </summary>
        /// <param name="dialogResult_">ダイアログ結果</param>
        public void TryClose(bool? dialogResult_ = null)
        {
            Execute.OnUIThread(() =>
            {
                if (_window == null)
                {
                    return;
                }
                if (_isDialog && dialogResult_.HasValue)
                {
                    _window.DialogResult = dialogResult_;
                }
                else
                {
                    _window.Close();
                }
            });
        }

        /// <summary>
        /// ウィンドウマネージャーから表示時に呼ばれます。
        /// </summary>
        internal void Activate(Window window_, bool isDialog_)
        {
            _window = window_;
            _isDialog = isDialog_;
            if (!_isInitialized)
            {
                _isInitialized = true;
                OnInitialize();
            }
            OnActivate();
        }

        /// <summary>
        /// ウィンドウマネージャーからウィンドウが閉じた後に呼ばれます。
        /// </summary>
        internal void Close()
        {
            _window = null;
            OnDeactivate(true);
        }
    }
}
