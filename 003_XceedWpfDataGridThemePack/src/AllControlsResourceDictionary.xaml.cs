/*
 * Resource dictionary with one dependency: the Brushes dictionary for the color mode.
 * ColorMode.Light gets the Light brushes and any other value gets the Dark ones. Initialize loads
 * its XAML.
 */
using System;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    internal partial class AllControlsResourceDictionary : MetroStyleBase
    {
        private static readonly Type[] s_dependenciesLight = new Type[] { typeof( Metro.Light.Brushes ) };
        private static readonly Type[] s_dependenciesDark = new Type[] { typeof( Metro.Dark.Brushes ) };

        public AllControlsResourceDictionary( ColorMode colorMode )
            : base( colorMode == ColorMode.Light ? s_dependenciesLight : s_dependenciesDark )
        {
        }

        internal override void Initialize()
        {
            this.InitializeComponent();
        }
    }
}
