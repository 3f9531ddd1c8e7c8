// Stand-in for Caliburn.Micro 3.x (not served here), written from this program's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    /// <summary>
    /// ビューモデルをウィンドウに表示する（Caliburn.Micro の代替）
    /// </summary>
    public interface IWindowManager
    {
        /// <summary>
        /// ビューモデルをモーダル表示し、ダイアログ結果を返します。
        /// </summary>
        bool? ShowDialog(object rootModel);
    }

    /// <summary>
    /// ビューモデル Ns.XViewModel に対してビュー Ns.XView を探して表示する（Caliburn.Micro の代替）
    /// </summary>
    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// ビューを探すアセンブリ（ブートストラッパーが選んだもの）
        /// </summary>
        internal static List<Assembly> ViewAssemblies = new List<Assembly>();

        /// <summary>
        /// ビューモデルをモーダル表示し、ダイアログ結果を返します。
        /// 閉じた後の OnDeactivate(true) の例外は呼び出し元へ送られます。
        /// </summary>
        public bool? ShowDialog(object rootModel)
        {
            var window = CreateWindow(rootModel, true);
            var result = window.ShowDialog();
            (rootModel as Screen)?.Close();
            return result;
        }

        /// <summary>
        /// ビューモデルをメインウィンドウとして表示します。
        /// </summary>
        internal void ShowRootWindow(object rootModel)
        {
            var window = CreateWindow(rootModel, false);
            window.Closed += (s, e) => (rootModel as Screen)?.Close();
            Application.Current.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// ビューを生成してビューモデルと結び付け、ビューモデルを初期化・活性化します。
        /// </summary>
        private Window CreateWindow(object rootModel, bool isDialog)
        {
            // Only a trailing "ViewModel" is replaced here. Caliburn.Micro's locator also maps a
            // "ViewModels" namespace to "Views", which this stub does not do.
            var viewName = Regex.Replace(rootModel.GetType().FullName, "ViewModel$", "View");
            var viewType = ViewAssemblies.Select(a => a.GetType(viewName)).FirstOrDefault(t => t != null);
            if (viewType == null)
            {
                throw new InvalidOperationException("Cannot find view for " + rootModel.GetType().FullName + ".");
            }
            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            var window = view as Window ?? new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            if (isDialog)
            {
                window.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            }
            window.DataContext = rootModel;
            BindMethods(view, rootModel);
            (rootModel as Screen)?.Activate(window, isDialog);
            return window;
        }

        /// <summary>
        /// x:Name がビューモデルの引数なし public メソッド名と同じボタン・メニュー項目のクリックで、そのメソッドを呼びます。
        /// </summary>
        private static void BindMethods(FrameworkElement view, object rootModel)
        {
            foreach (var method in rootModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only parameterless methods are bound, and Can-prefixed guard properties are not
                // checked. Caliburn.Micro's conventions also bind methods with parameters, apply
                // guards, and bind properties to controls by name.
                if (method.GetParameters().Length != 0 || method.IsSpecialName)
                {
                    continue;
                }
                RoutedEventHandler handler = (s, e) =>
                {
                    try
                    {
                        method.Invoke(rootModel, null);
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                };
                var element = view.FindName(method.Name);
                if (element is ButtonBase)
                {
                    ((ButtonBase)element).Click += handler;
                }
                else if (element is MenuItem)
                {
                    ((MenuItem)element).Click += handler;
                }
            }
        }
    }
}
