/*
 * Public dark-mode theme dictionary. Without a brush, the accent comes from AccentColor and falls
 * back to DefaultAccentColor.
 */
using System.Windows.Media;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    public class MetroDarkThemeResourceDictionary : MetroThemeResourceDictionaryBase
    {
        public MetroDarkThemeResourceDictionary()
        : base(ColorMode.Dark)
        {
        }

        public MetroDarkThemeResourceDictionary( Brush accentBrush )
        : base(accentBrush, ColorMode.Dark)
        {
        }
    }
}
