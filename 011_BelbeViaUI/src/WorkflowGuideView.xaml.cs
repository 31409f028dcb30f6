/*
 * Code-behind for the workflow guide view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace BelbeVia.UI
{
    public partial class WorkflowGuideView
    {
        public WorkflowGuideView()
        {
            InitializeComponent();
        }
    }
}
