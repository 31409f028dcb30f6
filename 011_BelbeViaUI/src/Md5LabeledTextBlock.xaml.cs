/*
 * A labeled MD5 display control with three dependency properties, Label, Md5Sum and
 * IsMd5InWhitelist, for its XAML to bind. None of them has a change callback, so the class only
 * stores the values.
 */
using System.Windows;

namespace BelbeVia.UI
{
    public partial class Md5LabeledTextBlock
    {
        #region Constructors

        public Md5LabeledTextBlock()
        {
            InitializeComponent();
        }
        #endregion
        
        #region Public Properties

        #region Label

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Null by default, so there is no label text until one is set.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(Md5LabeledTextBlock), new UIPropertyMetadata(null));

        #endregion

        #region IsMd5InWhitelist

        public bool IsMd5InWhitelist
        {
            get { return (bool)GetValue(IsMd5InWhitelistProperty); }
            set { SetValue(IsMd5InWhitelistProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so a sum is treated as not whitelisted unless a value is supplied.
        /// </summary>
        public static readonly DependencyProperty IsMd5InWhitelistProperty =
            DependencyProperty.Register("IsMd5InWhitelist", typeof(bool), typeof(Md5LabeledTextBlock), new UIPropertyMetadata(false));

        #endregion

        #region Md5Sum

        public string Md5Sum
        {
            get { return (string)GetValue(Md5SumProperty); }
            set { SetValue(Md5SumProperty, value); }
        }

        /// <summary>
        /// Null by default. The sum is held as a plain string with no format check here.
        /// </summary>
        public static readonly DependencyProperty Md5SumProperty =
            DependencyProperty.Register("Md5Sum", typeof(string), typeof(Md5LabeledTextBlock), new UIPropertyMetadata(null));

        #endregion

        #endregion

    }
}
