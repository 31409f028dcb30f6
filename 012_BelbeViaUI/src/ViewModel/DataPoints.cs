/*
 * Observable list of DataPoint entries that notifies bound views when it changes.
 */
using System.Collections.ObjectModel;

using log4net;


namespace BelbeVia.UI.ViewModel
{
    public class DataPoints : ObservableCollection<DataPoint>
    {
    }
}
