/*
 * Picks a page index for a multi-binding from a root navigation view model in value[0] and a
 * requested index in value[1]. A non-negative requested index wins. Otherwise the result is 0,
 * both when the current session's collection type is host-only and when it is not, so the
 * null-guarded session branch gives the same value as the default.
 */
using System;
using System.Windows.Data;
using System.Reflection;
using BelbeVia.UI.ViewModel;
using log4net;
using BelbeVia.Data;

namespace BelbeVia.UI.ValueConverters
{
    public class CollectionTypeToPageIndexConverter : IMultiValueConverter
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public object Convert(object[] value, System.Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            // attempt to find the target page index from the
            // given parameter
            int index = 0;

            RootNavigationNodeViewModel rootViewModel = value[0] as RootNavigationNodeViewModel;
            int selectedIndex = -1;
            try
            {
                // Convert.ToInt32 returns 0 for null and throws for text such as "abc", which
                // leaves selectedIndex at -1. The text "2" gives 2.
                selectedIndex = System.Convert.ToInt32(value[1]);
            }
            catch (Exception)
            {
                log.Debug("Could not convert " + value[1] + " to int");
                // do nothing - its okay
            }
            // if selected index is set, then that has highest
            // precendence, over automatic behavior.
            if (selectedIndex > -1)
            {
                index = selectedIndex;
            }
            else if (rootViewModel != null && rootViewModel.Manager != null && rootViewModel.Manager.CurrentSession != null
                && rootViewModel.Manager.CurrentSession.AuditInformation != null && rootViewModel.Manager.CurrentSession.AuditInformation.CollectionType == CollectionType.HostOnly)
            {
                index = 0;
            }

            return index;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter only works one way, so any binding that writes back through it gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
