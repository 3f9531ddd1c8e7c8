/*
 * A password input that can switch between a masked PasswordBox and a plain TextBox, keeping both
 * boxes and the bindable RawPassword property in sync. Clicking the border flips _previewPassword,
 * and UpdateControls swaps which box is visible and recolors the toggle. An edit in either box
 * writes RawPassword and the other box while _valueChanging is set, so the change callbacks those
 * writes trigger return at once instead of bouncing back. A RawPassword set from outside is
 * written into the box for the current mode, whose change handler then mirrors it into the other
 * box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;
using Microsoft.Win32;
namespace DTPlusCameraAppCommon.Controls
{
    /// <summary>
    /// LazyPasswordBox.xaml の相互作用ロジック
    /// </summary>
    public partial class LazyPasswordBox : UserControl
    {
        #region Dependency Property: RawPassword
        /// <summary>
        /// Registered as two-way by default, so a binding receives edits typed into either box
        /// without declaring Mode; the default value is the empty string.
        /// </summary>
        public static readonly DependencyProperty RawPasswordProperty =
            DependencyProperty.Register(
                "RawPassword",
                typeof(string),
                typeof(LazyPasswordBox),
                new FrameworkPropertyMetadata("",
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnRawPasswordChanged));

        public string RawPassword
        {
            get
            {
                return (string)GetValue(RawPasswordProperty);
            }
            set
            {
                SetValue(RawPasswordProperty, value);
            }
        }

        /// <summary>
        /// True while the plain TextBox is shown; it starts false, so the control opens masked.
        /// </summary>
        private bool _previewPassword = false;
        /// <summary>
        /// Reentrancy guard, set only inside the two change handlers while they write RawPassword
        /// and the other box.
        /// </summary>
        private bool _valueChanging = false;

        private static void OnRawPasswordChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var c = obj as LazyPasswordBox;
            // Ignores changes the control itself made from textbox1_TextChanged or
            // passwordbox1_PasswordChanged.
            if (c._valueChanging)
            {
                return;
            }
            // Only the box for the current mode is written here; its change handler then copies
            // the value to the other box and writes the same value back to RawPassword.
            if (c._previewPassword)
            {
                c.textbox1.Text = (string)e.NewValue;
            }
            else
            {
                c.SetPasswordBoxValue((string)e.NewValue);
            }
        }

        #endregion

        #region 初期化処理
        // --------------------------------------------------------
        // 初期化処理
        // --------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LazyPasswordBox()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the initial masked state once the loaded controls exist.
            UpdateControls();
        }
        #endregion

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each click toggles the mode; both boxes already hold the same text, so nothing needs
            // copying.
            _previewPassword = !_previewPassword;
            UpdateControls();
        }

        private void UpdateControls()
        {
            if (_previewPassword)
            {
                textbox1.Visibility = Visibility.Visible;
                passwordbox1.Visibility = Visibility.Hidden;
                border1.Background = Brushes.DodgerBlue;
                icon1.Foreground = Brushes.White;
            }
            else
            {
                textbox1.Visibility = Visibility.Hidden;
                passwordbox1.Visibility = Visibility.Visible;
                border1.Background = Brushes.White;
                icon1.Foreground = Brushes.Black;
            }
        }

        private void SetPasswordBoxValue(string password)
        {
            passwordbox1.Password = password;
        }

        private string GetPasswordBoxValue()
        {
            // Copies SecurePassword into unmanaged memory to read it as a string; the finally
            // block zeroes and frees that buffer even if the conversion throws.
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(passwordbox1.SecurePassword);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        private void textbox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this._valueChanging)
            {
                return;
            }
            try
            {
                this._valueChanging = true;
                this.RawPassword = textbox1.Text;
                passwordbox1.Password = textbox1.Text;
            }
            finally
            {
                this._valueChanging = false;
            }

        }

        private void passwordbox1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this._valueChanging)
            {
                return;
            }
            try
            {
                this._valueChanging = true;

                this.RawPassword = GetPasswordBoxValue();

                textbox1.Text = GetPasswordBoxValue();
            }
            finally
            {
                this._valueChanging = false;
            }
        }
    }
}
