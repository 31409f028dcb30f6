/*
 * Chooses a cell DataTemplate by using the bound item itself as a string key into one resource
 * dictionary that every selector instance shares. That dictionary is loaded from the cell-template
 * XAML on first read, unless a caller has already assigned one through the static property.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BelbeVia.UI.View
{
    public class DataGridCellTemplateSelector : DataTemplateSelector
    {
        private static ResourceDictionary dictionary;

        public static ResourceDictionary Dictionary
        {
            get
            {
                if (dictionary == null)
                {
                    dictionary = GetDictionary();
                }
                return dictionary;
            }
            set { dictionary = value; }
        }

        private static ResourceDictionary GetDictionary()
        {
            return new ResourceDictionary
            {
                Source =
                    new Uri(@"/BelbeVia.UI;component/Themes/DataGridCellTemplates.xaml",
                            UriKind.RelativeOrAbsolute)
            };
        }

        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            try
            {
                string key = item as string;

                // A non-string item gives null without touching the dictionary. A key that is
                // missing, or that maps to something other than a DataTemplate, also gives null.
                var dt = key != null ? Dictionary[ key ] as DataTemplate : null;
                return dt ?? null;
            } 
            catch( Exception )
            {
                throw;
            }
        }
    }
}
