#region USINGS

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion

namespace ElleRia.Controls
{
    /// <summary>
    /// A text box that shows its Watermark, greyed, while it is empty and not focused.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        /// <summary>
        /// The hint shown while the box is empty.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(null, OnWatermarkChanged));

        private Brush normalBackground;

        /// <summary>
        /// The hint shown while the box is empty.
        /// </summary>
        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        private static void OnWatermarkChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((WatermarkTextBox)sender).UpdateWatermark();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            UpdateWatermark();
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            bool show = string.IsNullOrEmpty(Text) && !IsKeyboardFocused && !string.IsNullOrEmpty(Watermark);
            if (show)
            {
                if (normalBackground == null)
                {
                    normalBackground = Background;
                }
                TextBlock hint = new TextBlock { Text = Watermark, Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) };
                Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
            }
            else if (normalBackground != null)
            {
                Background = normalBackground;
                normalBackground = null;
            }
        }
    }
}
