/*
 * Shows signal strength as five rectangle lamps. Setting the RatingValue dependency property
 * repaints the first RatingValue lamps with OnBrush and the rest with OffBrush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
namespace DTPlusCamera.View
{
    /// <summary>
    /// WifiIndicator.xaml の相互作用ロジック
    /// </summary>
    public partial class WifiIndicator : UserControl
    {
        // Using a DependencyProperty as the backing store for RatingValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RatingValueProperty =
         DependencyProperty.Register("RatingValue", typeof(int),
         typeof(WifiIndicator),
         new FrameworkPropertyMetadata(0,
                new PropertyChangedCallback(OnRatingValueChanged)));
        /// <summary>
        /// These are plain fields, not dependency properties. They are read only when RatingValue
        /// changes, so assigning them has no visible effect until the next change.
        /// </summary>
        public Brush OnBrush = Brushes.DeepSkyBlue;
        public Brush OffBrush = Brushes.LightGray;
        public WifiIndicator()
        {
            this.InitializeComponent();
        }
        public int RatingValue
        {
            get { return (int)GetValue(RatingValueProperty); }
            set { SetValue(RatingValueProperty, value); }
        }
        /// <summary>
        /// WPF calls this only when the value actually changes. The default of 0 at creation
        /// triggers no repaint, and the lamps keep their XAML fill until a different value is set.
        /// </summary>
        private static void OnRatingValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            WifiIndicator ctrl = obj as WifiIndicator;
            if (ctrl != null)
            {
                // プロパティで定義した、信号の強さ（点灯させるランプの本数）分の ランプを青色に変更し、
                // 信号の強さのランプ以外のランプを 灰色に変更する
                int rate = (int)e.NewValue;

                Rectangle[] rectangles = new Rectangle[] {
                ctrl.rect1,
                ctrl.rect2,
                ctrl.rect3,
                ctrl.rect4,
                ctrl.rect5
            };
                int cnt = 0;
                // cnt carries over into the second loop, so with rate 3, rect1 to rect3 get
                // OnBrush and rect4 and rect5 get OffBrush. A rate of 0 or below turns all five
                // off, and the rate must not exceed the array's five entries.
                for (; cnt < rate; cnt++)
                {
                    rectangles[cnt].Fill = ctrl.OnBrush;
                }
                for (; cnt < rectangles.Length; cnt++)
                {
                    rectangles[cnt].Fill = ctrl.OffBrush;
                }
            }
        }
    }
}
