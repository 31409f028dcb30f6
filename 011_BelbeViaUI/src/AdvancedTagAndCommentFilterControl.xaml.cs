/*
 * Code-behind for a WPF user control that adds no members beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelbeVia.UI
{
    /// <summary>
    /// Interaction logic for AdvancedTagAndCommentFilterControl.xaml
    /// </summary>
    public partial class AdvancedTagAndCommentFilterControl : UserControl
    {
        public AdvancedTagAndCommentFilterControl()
        {
            this.InitializeComponent();
        }
    }
}
