/*
 * Chooses the detail template for an audit item from a resource dictionary that is loaded on first
 * use from the assembly's AuditItemDetailTemplates XAML. Non-audit items get the "default"
 * template and tag-and-comment items always get "Tags". Other items look up a key built from their
 * audit type and context, and fall back to "default" when that key is missing.
 */
using System.Windows;
using System.Windows.Controls;
using BelbeVia.UI.ViewModel;

namespace BelbeVia.UI
{
    class AuditItemDetailsSelector : DataTemplateSelector
    {

        /// <summary>
        /// One dictionary is shared by every selector instance; the setter can replace it, and the
        /// getter loads it from the component URI only while it is null.
        /// </summary>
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
            return new ResourceDictionary { Source = new System.Uri("/BelbeVia.UI;component/Themes/AuditItemDetailTemplates.xaml", System.UriKind.RelativeOrAbsolute) };
        }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            var aitem = item as IAuditItemViewModel;
            if (aitem == null)
            {
                return Dictionary["default"] as DataTemplate;   
            }

            var typename = aitem.AuditType.ToString();
            // For example, an AuditType that prints as Edit with Context Note gives the key
            // Edit_Note.
            typename = string.Format("{0}_{1}", typename, aitem.Context);

            var tagandcomment = item as TagAndCommentAuditItemViewModel;
            if (tagandcomment != null)
            {
                return Dictionary["Tags"] as DataTemplate;  
            }

            if (!string.IsNullOrEmpty(typename) && Dictionary.Contains(typename))
            {
                return Dictionary[typename] as DataTemplate; 
            }
                    
                    return Dictionary["default"] as DataTemplate;  
   
        }
    }
}
