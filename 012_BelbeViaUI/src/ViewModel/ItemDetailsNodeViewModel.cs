using IO = System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// This is an <see cref="NavigationNodeViewModel"/> that provides an <see cref="IAuditItemViewModel"/> to handle the
    /// display of a specific item's details.
    /// </summary>
    public class ItemDetailsNodeViewModel : NavigationNodeViewModel
    {
        /// <summary>
        /// Null until a selection supplies a details view model.
        /// </summary>
        private IAuditItemViewModel auditItemViewModel = null;
        /// <summary>
        /// This is the <see cref="IAuditItemViewModel"/> that is responsible for the details of the item.  This object is
        /// expected to provide a <see cref="FrameworkElement.DataContext"/> or <see cref="Control.Content"/> that represents the
        /// item's details, and is bound into the view.
        /// </summary>
        public IAuditItemViewModel AuditItemViewModel
        {
            get
            {
                return auditItemViewModel;
            }
            set
            {
                // Change notifications are raised only for a different instance, so assigning the
                // same view model again does not rebind the view.
                if (value != auditItemViewModel)
                {
                    // Changing is raised before the field is replaced and Changed after, so
                    // listeners see the old value first and the new one second.
                    OnPropertyChanging("AuditItemViewModel");
                    auditItemViewModel = value;
                    OnPropertyChanged("AuditItemViewModel");
                }                
            }
        }
    }
}
