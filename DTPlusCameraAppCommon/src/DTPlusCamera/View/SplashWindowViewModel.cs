/*
 * Minimal splash screen whose only action, Close, closes it.
 */
using System.Windows;

using Caliburn.Micro;

namespace DTPlusCamera.View
{
	public class SplashWindowViewModel : Screen, ISplashWindowViewModel
	{
        // コンストラクタ
        public SplashWindowViewModel()
        {
        }

        public void Close()
        {
            TryClose();
        }
    }
}
