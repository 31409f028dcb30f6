using System.Xml.Serialization;

namespace BelbeVia.Data {
    /// <summary>
    /// Base class to build query strings dynamically
    /// </summary>
    public class QueryBuilderParameter {
        /// <summary>
        /// This holds the table name that query builders insert into generated queries.
        /// </summary>
        public string TableName { get; set; }     
    }


}
