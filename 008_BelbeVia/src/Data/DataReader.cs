/*
 * Holds a named query parameter, and the progress data passed with load-progress events: a message
 * plus completed and total counts.
 */
using System;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Windows;

namespace BelbeVia.Data
{
    [Serializable()]
    public class QueryParameter
    {
        public string ParamName { get; set; }
        /// <summary>
        /// The value is typed as object so any value can be supplied, and value types are boxed.
        /// </summary>
        public object ParamValue { get; set; }

        public QueryParameter(string paramname, object paramvalue)
        {
            ParamName = paramname;
            ParamValue = paramvalue;
        }
    }

    public class LoadProgressEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int CompletedCount { get; set; }
        public int TotalCount { get; set; }
    }
}
