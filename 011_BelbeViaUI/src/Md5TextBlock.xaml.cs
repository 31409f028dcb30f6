/*
 * The unlabeled counterpart of Md5LabeledTextBlock. It registers the same Md5Sum and
 * IsMd5InWhitelist properties with the same defaults, with Md5TextBlock as the owner.
 */
using System.Windows;

namespace BelbeVia.UI
{
    public partial class Md5TextBlock
    {
        #region Constructors

        public Md5TextBlock()
        {
            InitializeComponent();
        }
        #endregion
        
        #region Public Properties

        #region IsMd5InWhitelist

        public bool IsMd5InWhitelist
        {
            get { return (bool)GetValue(IsMd5InWhitelistProperty); }
            set { SetValue(IsMd5InWhitelistProperty, value); }
        }

        /// <summary>
        /// False by default, and no callback runs on change, so the class itself does not react to
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsMd5InWhitelistProperty =
            DependencyProperty.Register("IsMd5InWhitelist", typeof(bool), typeof(Md5TextBlock), new UIPropertyMetadata(false));

        #endregion

        #region Md5Sum

        public string Md5Sum
        {
            get { return (string)GetValue(Md5SumProperty); }
            set { SetValue(Md5SumProperty, value); }
        }

        /// <summary>
        /// Null until set, and stored as given without validation.
        /// </summary>
        public static readonly DependencyProperty Md5SumProperty =
            DependencyProperty.Register("Md5Sum", typeof(string), typeof(Md5TextBlock), new UIPropertyMetadata(null));

        #endregion

        #endregion

    }
}
