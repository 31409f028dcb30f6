/*
 * Theme key that adds a color mode and an accent brush to the base view, theme and element types.
 * Both extra properties can be set only once. For a SolidColorBrush accent the Color is stored,
 * and Equals and GetHashCode compare solid brushes by that color rather than by instance. So a key
 * built from a caller's brush can equal one built from the shared cached brush of the same color.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.DataGrid.Markup;

namespace Xceed.Wpf.DataGrid.ThemePack.Markup
{
    [MarkupExtensionReturnType( typeof( MetroThemeKey ) )]
    public class MetroThemeKey : ThemeKey
    {
        public MetroThemeKey()
        {
        }

        public MetroThemeKey( Type targetViewType, Type themeType, Type targetElementType, ColorMode targetColorMode, Brush targetAccentBrush )
          : base( targetViewType, themeType, targetElementType )
        {
            // A null accent brush is rejected outside the designer and accepted in design mode.
            if( !MetroThemeKey.IsDesignMode && ( targetAccentBrush == null ) )
                throw new ArgumentNullException( "targetAccentBrush" );

            m_targetColorMode = targetColorMode;
            this.TargetAccentBrush = targetAccentBrush;
        }

        public ColorMode TargetColorMode
        {
            get
            {
                return m_targetColorMode;
            }
            set
            {
                // Set-once rule: a second assignment through this setter throws.
                if( m_targetColorModeInitialized )
                    throw new InvalidOperationException( "An attempt was made to set the TargetColorMode property when it has already been initialized." );

                m_targetColorMode = value;
                m_targetColorModeInitialized = true;
            }
        }

        public Brush TargetAccentBrush
        {
            get
            {
                return m_targetAccentBrush;
            }
            set
            {
                if( m_targetAccentBrushInitialized )
                    throw new InvalidOperationException( "An attempt was made to set the TargetAccentBrush property when it has already been initialized." );

                m_targetAccentBrush = value;
                m_targetAccentBrushInitialized = true;

                // A non-solid brush leaves m_targetAccentBrushColor null, and Equals then falls
                // back to object.Equals on the two brushes.
                var colorBrush = m_targetAccentBrush as SolidColorBrush;
                if( colorBrush != null )
                {
                    m_targetAccentBrushColor = colorBrush.Color;
                }
            }
        }

        public override bool Equals( object obj )
        {
            if( object.ReferenceEquals( obj, this ) )
                return true;

            MetroThemeKey other = obj as MetroThemeKey;
            if( object.ReferenceEquals( other, null ) )
                return false;

            if( !base.Equals( other ) )
                return false;

            bool isEqual = object.Equals( other.TargetColorMode, this.TargetColorMode );

            if( isEqual )
            {
                // Comparing TargetAccentBrush doesn't work when the colors are equal but they are 2 distinct Brush instances.
                // This is done because storing the colors and comparing them is faster.

                if( m_targetAccentBrushColor != null )
                {
                    // The other key must also hold a SolidColorBrush. For example, two separate
                    // SolidColorBrush instances of one Color compare equal here, while a solid
                    // brush and a gradient brush never do.
                    var otherColorBrush = other.TargetAccentBrush as SolidColorBrush;

                    isEqual = ( otherColorBrush != null ) && ( otherColorBrush.Color == m_targetAccentBrushColor.Value );
                }
                else
                {
                    isEqual = object.Equals( other.TargetAccentBrush, this.TargetAccentBrush );
                }
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            // A null stored color hashes to 0. The color mode is not part of the hash; keys that
            // differ only in color mode are told apart by Equals.
            return base.GetHashCode() ^ m_targetAccentBrushColor.GetHashCode();
        }

        private ColorMode m_targetColorMode;
        private bool m_targetColorModeInitialized;
        /// <summary>
        /// Evaluated once per process, from a freshly created DependencyObject.
        /// </summary>
        private static readonly bool IsDesignMode = global::System.ComponentModel.DesignerProperties.GetIsInDesignMode( new DependencyObject() );
        private Brush m_targetAccentBrush;
        /// <summary>
        /// Nullable, so "no solid color" is distinct from every real Color.
        /// </summary>
        private Color? m_targetAccentBrushColor;
        private bool m_targetAccentBrushInitialized;
    }
}
