/*
 * An observable collection of module categories that can be indexed by the name of a TrustStatus.
 */
using System.Collections.ObjectModel;
using System.Linq;
using BelbeVia.Data;
using ElleRia.Converters;

namespace BelbeVia.UI.ViewModel
{
    public class ModuleCategoriesViewModel : ObservableCollection<ModuleCategoryViewModel>
    {
        public ModuleCategoryViewModel this[string trustStatus]
        {
            get
            {
                // Returns the first category whose status name equals the key exactly; First
                // throws if none matches.
                var result = this.First(module => module.TrustStatus.ToString() == trustStatus);
                return result;
            }
        }
    }
}
