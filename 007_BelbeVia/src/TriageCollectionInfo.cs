/*
 * Pairs a session location with a ZipUtil.UnZipInfo for a triage package.
 */
namespace BelbeVia
{
    public class TriageCollectionInfo
    {
        public string SessionLocation { get; set; }

        public ZipUtil.UnZipInfo TriagePackage { get; set; }
    }
}
