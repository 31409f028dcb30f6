/*
 * Depends only on AllControlsResourceDictionary and loads no XAML of its own, so its content is
 * whatever Prepare merges and stores into it.
 */
using System;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    internal sealed class ExplicitStyle : MetroStyleBase
    {
        private static readonly Type[] s_dependencies = new Type[] { typeof( AllControlsResourceDictionary ) };

        public ExplicitStyle(  ColorMode colorMode )
            : base(s_dependencies)
        {
        }
    }
}
