/*
 * Wraps XmlUtils.Deserialize with an empty Type array, returning default(T), null for reference
 * types, whenever it throws; the debugger steps over it.
 */
using System;
using ElleRia.Utils;

namespace BelbeVia
{
    public static class XmlUtilsAddon
    {
        [System.Diagnostics.DebuggerStepThrough]
        public static T TryDeserialize<T>(string path)
        {
            try
            {
                return XmlUtils.Deserialize<T>(path, new Type[0]);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
