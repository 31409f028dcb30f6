/*
 * Supplies the history entry, item and link types that the history file load passes to
 * XmlUtils.Deserialize as extra types.
 */
using System;

namespace ElleRia.Utils
{
    public class HistoryUtils
    {
        public static Type[] GetExtraTypes()
        {
            return new Type[]
                       {
                           typeof (HistoryFileEntry), 
                           typeof(HistoryFileEntryItem),
                           typeof(HistoryFileLink)
                       };
        }
    }
}
