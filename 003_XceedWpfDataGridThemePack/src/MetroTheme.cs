/*
 * Table-flow theme whose default style keys are MetroThemeKeys carrying the dictionary's color
 * mode and accent brush. These keys line up with the ones MetroImplicitThemeKey produces inside
 * ImplicitStyle.
 */
using System;
using System.Windows;
using  Xceed.Wpf.DataGrid.Markup;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    [TargetView(typeof(TableflowView))]
    public class MetroTheme : DictionaryTheme
    {
        public MetroTheme()
            : base()
        {
        }

        public MetroTheme(MetroThemeResourceDictionaryBase themeResourceDictionary)
            : base(themeResourceDictionary)
        {
        }

        protected override ThemeKey CreateDefaultStyleKey(Type viewType, Type elementType)
        {
            // The cast throws if ThemeResourceDictionary holds anything other than a
            // MetroThemeResourceDictionaryBase.
            var themeDictionary = (MetroThemeResourceDictionaryBase)this.ThemeResourceDictionary;

            if (themeDictionary == null)
            {
                // With no dictionary, the key uses Light and a null brush, which MetroThemeKey
                // accepts only in design mode.
                return new Markup.MetroThemeKey(viewType, this.GetType(), elementType, ColorMode.Light, null);
            }

            // AccentBrush may be the caller's own instance rather than the cached one, so keys
            // match by color through MetroThemeKey.Equals.
            return new Markup.MetroThemeKey(viewType, this.GetType(), elementType, themeDictionary.ColorMode, themeDictionary.AccentBrush);
        }
    }
}
