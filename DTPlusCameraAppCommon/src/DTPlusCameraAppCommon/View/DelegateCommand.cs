using System;
using System.Windows.Input;

namespace DTPlusCameraAppCommon.View
{
    /// <summary>
    /// 処理を渡して作るコマンドです（常に実行可能）。
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// 実行する処理
        /// </summary>
        private readonly Action<object> _execute;

        /// <summary>
        /// 実行可否の変更イベント（常に実行可能なため発生しない）
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="execute_">実行する処理</param>
        public DelegateCommand(Action<object> execute_)
        {
            _execute = execute_;
        }

        /// <summary>
        /// 実行可否を返します。
        /// </summary>
        public bool CanExecute(object parameter_)
        {
            return true;
        }

        /// <summary>
        /// 処理を実行します。
        /// </summary>
        public void Execute(object parameter_)
        {
            _execute(parameter_);
        }
    }
}
