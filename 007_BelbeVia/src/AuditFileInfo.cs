/*
 * Names the generator and MIME type for one audit file.
 */
namespace BelbeVia
{
    public class AuditFileInfo
    {
        public string GeneratorName { get; set; }
        public string MimeType { get; set; }
    }
}
