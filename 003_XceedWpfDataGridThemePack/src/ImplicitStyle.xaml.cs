/*
 * Root of the implicit-style tree. It depends on ExplicitStyle and loads its own XAML in
 * Initialize. As an IMetroStyleContext it exposes the color mode and accent brush that
 * MetroImplicitThemeKey reads.
 */
using System;
using System.Windows.Media;

namespace Xceed.Wpf.DataGrid.ThemePack
{
    internal partial class ImplicitStyle : MetroStyleBase, IMetroStyleContext
    {
        private static readonly Type[] s_dependencies = new Type[] { typeof( ExplicitStyle ) };
        private readonly ColorMode m_colorMode;

        public ImplicitStyle(  ColorMode colorMode )
            : base(s_dependencies)
        {
            m_colorMode = colorMode;
        }

        public ColorMode ColorMode
        {
            get
            {
                return m_colorMode;
            }
        }

        public Brush AccentBrush
        {
            get
            {
                // Reads the entry that Prepare stores before it calls Initialize; before that
                // point the result is null.
                return this[ MetroThemeResourceDictionaryBase.MetroAccentColorBrushKey ] as Brush;
            }
        }

        internal override void Initialize()
        {
            this.InitializeComponent();
        }
    }
}
