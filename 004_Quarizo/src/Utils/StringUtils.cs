using System;

namespace Quarizo
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// The text after the first start and before the next end; to the end of the text when end
        /// is null or not found, from the beginning when start is null. Null when start is not found.
        /// </summary>
        public static string Between(string text, string start, string end)
        {
            if (text == null)
            {
                return null;
            }
            int from = 0;
            if (!String.IsNullOrEmpty(start))
            {
                int i = text.IndexOf(start, StringComparison.Ordinal);
                if (i < 0)
                {
                    return null;
                }
                from = i + start.Length;
            }
            int to = String.IsNullOrEmpty(end) ? -1 : text.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? text.Substring(from) : text.Substring(from, to - from);
        }
    }
}
