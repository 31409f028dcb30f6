/*
 * Code-behind for a WPF view that only loads its XAML and adds one string dependency property,
 * WatermarkText, for its markup to bind.
 */
using System.Windows;

namespace BelbeVia.UI
{
    /// <summary>
    /// Interaction logic for AddMRIRuleEntryView.xaml
    /// </summary>
    public partial class AddMRIRuleEntryView
    {
        public AddMRIRuleEntryView()
        {
            this.InitializeComponent();
        }

        #region Watermark

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        /// <summary>
        /// Registered with a default of "Enter a new item here", so reading WatermarkText yields
        /// that text until a value is set.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(AddMRIRuleEntryView), new UIPropertyMetadata("Enter a new item here"));

        #endregion
    }
}
