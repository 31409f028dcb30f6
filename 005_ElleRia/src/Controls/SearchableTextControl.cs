#region USINGS

using System.Windows.Controls;

#endregion

namespace CSWPFSearchAndHighlightTextBlockControl
{
    /// <summary>
    /// Replacement for an outside sample control that is not in the repo: a text block whose Text
    /// (SearchableTextControl.TextProperty) the MD5 grid cell binds.
    /// </summary>
    public class SearchableTextControl : TextBlock
    {
    }
}
