/*
 * Script command for the indicator subtype. By default it sets the transfer mode to stream, takes
 * audit result XML as input and produces document XML, and it carries indicator URI strings
 * written as indicator elements under indicators.
 */
using System.Collections.Generic;

using System.Xml.Serialization;

namespace Quarizo.Model
{
    /// <summary>
    /// Indicator data source command
    /// </summary>
    [DataFormat(VendorScopedSubType = "script.indicator", DefaultFileExtension="Batch.xml")]
    public class TIPCommand : ScriptCommand
    {
        public TIPCommand()
        {
            this.TransferMode = "stream";
            this.Input = new InputSpecification("application/vnd.quarizo.auditresult+xml");
            this.Result = new ResultSpecification("application/vnd.quarizo.document+xml");
        }

        public class IndicatorUriList : IAddressListSource
        {
            public IndicatorUriList()
            {
            }

            [XmlElement("indicator")]
            public List<string> AddressList { get; set; }

            /// <summary>
            /// AddressList starts null, and Add creates it on first use, so callers can add items
            /// without setting it up first.
            /// </summary>
            public void Add(string item)
            {
                if (AddressList == null)
                    AddressList = new List<string>();

                AddressList.Add(item);
            }
        }

        [XmlAttribute("transfermode")]
        public string TransferMode { get; set; }
        [XmlElement("indicators")]
        public IndicatorUriList IndicatorUris { get; set; }
    }
}
