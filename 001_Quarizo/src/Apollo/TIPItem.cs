/*
 * XML shape of one indicator record under the tipItem root. It holds names and identifying strings
 * for the indicator and the host, references to an audit result, a document and content, a list of
 * unsigned 64-bit row values, and the issues found. The XsdDataFormat attribute places it in the
 * ResultDataOnly set, inside an itemList container.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Quarizo.Model;

namespace Quarizo.Apollo
{

    /// <summary>
    /// TIPItem
    /// </summary>
    [XmlRoot("tipItem")]
    [XsdDataFormat("http://schemas.quarizo.com/2013/11/", "mir.tipitem", Priority = 0, MemberOf = "ResultDataOnly", ContainerName = "itemList")]
    public class TIPItem : ItemBase
    {
        /// <summary>
        /// The element names in the XML differ from the property names: sig_name holds
        /// IndicatorName and sig_ident holds IndicatorHref.
        /// </summary>
        [XmlElement("sig_name")]
        public string IndicatorName { get; set; }
        [XmlElement("sig_ident")]
        public string IndicatorHref { get; set; }
        [XmlElement("host_name")]
        public string HostName { get; set; }
        [XmlElement("host_ident")]
        public string HostHref { get; set; }
        [XmlElement("audit_result")]
        public string AuditResultHref { get; set; }
        [XmlElement("document")]
        public string DocumentHref { get; set; }
        [XmlElement("content")]
        public string ContentHref { get; set; }
        /// <summary>
        /// Row list
        /// </summary>
        [XmlArray("rowList"), XmlArrayItem("row")]
        public List<UInt64> RowList { get; set; }
        /// <summary>
        /// Issues
        /// </summary>
        [XmlElement("issues")]
        public IssueList Issues { get; set; }
    }
}
