/*
 * A toggle-style control that exposes two dependency properties, Source for the image and
 * IsChecked for the state, so that its XAML and callers can bind them.
 */
using System.Windows;
using System.Windows.Media;

namespace BelbeVia.UI
{
    public partial class ImageToggleButton
    {
        #region Constructors

        public ImageToggleButton()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        #region Source

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so no image is set until a caller supplies one.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(ImageToggleButton), new UIPropertyMetadata(null));

        #endregion

        #region IsChecked

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Defaults to false. No change callback is registered, so the class itself does nothing
        /// when the value flips.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(ImageToggleButton), new UIPropertyMetadata(false));

        #endregion

        #endregion
    }
}
