namespace Quarizo.Model
{
    /// <summary>
    /// The level of an issue, most severe first. The names are those of the audit issue levels
    /// of the session, which parse one into the other by name.
    /// </summary>
    public enum IssueLevel
    {
        Fatal,
        Alert,
        Critical,
        Error,
        Warning,
        Notice,
        Info,
        Debug,
        DebugSystem,
        DebugApp,
        DebugComm
    }
}
