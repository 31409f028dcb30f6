/*
 * Dark leaf dictionary with no dependencies that loads its XAML in Initialize. It takes a
 * ColorMode only because Prepare constructs every dependency with one.
 */
using System;
using System.Windows.Media;

namespace Xceed.Wpf.DataGrid.ThemePack.Metro.Dark
{
    internal partial class Brushes : MetroStyleBase
    {
        private static readonly Type[] s_dependencies = new Type[0];

        public Brushes( ColorMode colorMode )
            : base(s_dependencies)
        {
        }

        internal override void Initialize()
        {
            this.InitializeComponent();
        }
    }
}
