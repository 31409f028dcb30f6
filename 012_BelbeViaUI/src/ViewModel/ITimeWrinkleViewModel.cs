/*
 * Contract for a view model editing a TimeWrinkle, loading from and saving to it.
 */
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    public interface ITimeWrinkleViewModel
    {
        bool IsEditing { get; set; }
        TimeWrinkle TimeWrinkle { get; set; }

        void RefreshFromTimeWrinkle();
        void SaveToTimeWrinkle();
    }
}
