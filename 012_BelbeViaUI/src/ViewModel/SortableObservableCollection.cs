using System.Collections.ObjectModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// The observable collection of the navigation nodes' children.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
    }
}
