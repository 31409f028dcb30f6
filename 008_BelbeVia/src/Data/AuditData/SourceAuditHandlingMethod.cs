namespace BelbeVia.Data.AuditData
{
    /// <summary>
    /// What happens to source audit files during import.
    /// </summary>
    public enum SourceAuditHandlingMethod
    {
        Move,
        Copy,
        UseOriginalLocation,

        // The names the callers use.
        MoveAudit = Move,
        MoveToSessionLocation = Move,
        StandardProcess = Move,
        CopyAudit = Copy,
        CopyToSessionLocation = Copy,
        NoHandling = UseOriginalLocation
    }
}
