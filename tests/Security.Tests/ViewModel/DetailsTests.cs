using BelbeVia;
using BelbeVia.UI.ViewModel;
using Xunit;

namespace Security.Tests.ViewModel
{
    /// <summary>
    /// Browse audit data: the DNS node's side panel describes the selected row's record type
    /// from the shipped Configuration/DnsRecordTypes.xml, or as unknown when the file lacks it.
    /// </summary>
    [Collection("ApplicationManager")]
    public class DetailsTests
    {
        [Fact]
        public void ADnsRecordType_IsDescribedFromTheShippedDescriptions()
        {
            // What the DNS node shows for a selected row whose RecordType is CNAME.
            var details = new DnsRecordDetailsViewModel(DnsRecordTypes.GetDnsRecordTypes().DnsRecordTypeDescriptions["CNAME"]);

            Assert.Equal("DNS Record Type: CNAME", details.DisplayType);
            Assert.Contains("alias", details.RecordDescription.RecordTypeDescription);
        }

        [Fact]
        public void ARecordTypeMissingFromTheShippedDescriptions_IsShownAsUnknown()
        {
            // What the DNS node shows for a selected row whose RecordType (TYPE65) the file lacks.
            var details = new DnsRecordDetailsViewModel(DnsRecordTypes.GetDnsRecordTypes().DnsRecordTypeDescriptions["TYPE65"]);

            Assert.Null(details.RecordDescription);
            Assert.Equal("DNS Record Type: [Unknown]", details.DisplayType);
        }
    }
}
