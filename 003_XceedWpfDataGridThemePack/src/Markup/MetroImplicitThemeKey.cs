/*
 * Markup extension that becomes a MetroThemeKey for the dictionary being loaded. ProvideValue
 * takes the XAML root object and copies its ColorMode and AccentBrush into the key, next to the
 * view, theme and element types. Keys built this way can equal the MetroThemeKey that MetroTheme
 * builds for the same settings.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;
using Xceed.Wpf.DataGrid.Markup;

namespace Xceed.Wpf.DataGrid.ThemePack.Markup
{
    [MarkupExtensionReturnType( typeof( MetroImplicitThemeKey ) )]
    internal sealed class MetroImplicitThemeKey : ThemeKey
    {
        public MetroImplicitThemeKey()
        {
        }

        public MetroImplicitThemeKey( Type targetViewType, Type themeType, Type targetElementType )
          : base( targetViewType, themeType, targetElementType )
        {
        }

        public override object ProvideValue( IServiceProvider serviceProvider )
        {
            // Throws NotSupportedException when there is no IRootObjectProvider or when the root
            // is not an IMetroStyleContext.
            IRootObjectProvider rootObjectProvider = ( IRootObjectProvider )serviceProvider.GetService( typeof( IRootObjectProvider ) );

            if( rootObjectProvider == null )
            {
                throw new NotSupportedException();
            }

            IMetroStyleContext metroStyleContext = rootObjectProvider.RootObject as IMetroStyleContext;

            if( metroStyleContext == null )
            {
                throw new NotSupportedException( "TODODOC: The root object must implement IMetroStyleContext. " );
            }

            return new MetroThemeKey( this.TargetViewType, this.ThemeType, this.TargetElementType, metroStyleContext.ColorMode, metroStyleContext.AccentBrush );
        }
    }
}
