/*
 * Public light-mode theme dictionary. Without a brush, the accent comes from AccentColor and falls
 * back to DefaultAccentColor.
 */
using System.Windows.Media;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    public class MetroLightThemeResourceDictionary : MetroThemeResourceDictionaryBase
    {
        public MetroLightThemeResourceDictionary()
        : base(ColorMode.Light)
        {
        }

        public MetroLightThemeResourceDictionary( Brush accentBrush )
        : base(accentBrush, ColorMode.Light)
        {
        }
    }
}
