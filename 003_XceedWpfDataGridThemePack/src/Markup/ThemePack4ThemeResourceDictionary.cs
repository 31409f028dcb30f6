/*
 * Builds the base URI from its own assembly once and shares it across all instances. If two
 * threads race, CompareExchange keeps the first value published and both threads return that
 * value.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Xceed.Wpf.Controls.Markup;

namespace Xceed.Wpf.DataGrid.ThemePack.Markup
{
	[EditorBrowsable( EditorBrowsableState.Never )]
	[Browsable( false )]
	public sealed class ThemePack4ThemeResourceDictionary : SharedThemeResourceDictionary
	{
		protected override Uri GetBaseUri()
		{
			if( s_baseUri == null )
			{
				Uri newBaseUri = this.CreateBaseUri( this.GetType().Assembly );
				Interlocked.CompareExchange( ref s_baseUri, newBaseUri, null );
			}

			return s_baseUri;
		}

		private static Uri s_baseUri;
	}
}
