/*
 * Declares what a caller can read about a batch result: where the memory image and batch result
 * live, its issue, audit and per-generator duplicate files, availability and duplicate-module
 * flags, a Loaded flag, and one method that loads all this from an audit location.
 */
using System.Collections.Generic;

namespace BelbeVia.Data
{
    public interface IBatchResultInformation
    {
        string MemoryImageLocation { get; set; }
        string BatchResultLocation { get; set; }
        List<string> IssueFiles { get; set; }
        List<string> AuditResultFiles { get; set; }
        bool IsDigitalSignatureAvailable { get; set; }
        bool IsBatchResultAvailable { get; set; }
        bool ContainsDuplicateModulesInBatchResult { get; set; }
        List<string> DuplicateFilesByGenerator { get; set; }
        List<string> AvailableGenerators { get; set; }
        bool Loaded { get; set; }

        void LoadBatchResultInformationFromAuditLocation (string auditLocation);
    }
}
