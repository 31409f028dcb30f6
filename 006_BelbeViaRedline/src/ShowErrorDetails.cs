/*
 * Defines three named error-detail levels: Message, Normal and Detailed.
 */
using System.Windows;
using log4net;
using BelbeVia.UI;
using BelbeVia.UI.ViewModel;
using ElleRia.Utils;

namespace BelbeVia.Redline
{
    public enum ShowErrorDetails
    {
        Message,
        Normal,
        Detailed
    }
}
