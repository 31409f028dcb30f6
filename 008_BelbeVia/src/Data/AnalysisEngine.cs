/*
 * Declares the analysis kinds and the engine contract that runs them over a database. Each
 * analysis has its own method; callers can check completion per AnalysisType and listen for
 * AnalysisCompleted, while progress comes through IProgressProvider. The engine holds the database
 * interface and a whitelisting engine.
 */
using log4net;
using ElleRia.Utils;


namespace BelbeVia.Data
{
    public delegate void AnalysisCompletedEventHandler(object obj, AnalysisCompletedEventArgs args);

    /// <summary>
    /// Values used by IsAnalysisCompleted and by IAnalysisDependent's dependency lists.
    /// </summary>
    public enum AnalysisType
    {
        None,
        AgentEventBoundaries,
        RegistryTree,
        DirectoryTree,
        DeviceTree,
        HookTrustStatus,
        ProcessTree,
        MRIScoring,
        HandleTrustStatus,
        MD5Whitelisting,
        UniqueFilterFields
    }

    public interface IAnalysisEngine : IProgressProvider
    {
        IDatabaseInterface DatabaseInterface { get; set; }
        IWhitelistingAnalysisEngine WhitelistingEngine { get; set; }
        bool IsAnalysisCompleted(AnalysisType analysis);
        event AnalysisCompletedEventHandler AnalysisCompleted;
        void CheckAnalyses();
        void CreateDirectoryTree();
        void CreateDeviceTree();
        void CreateRegistryTree();
        void CreateProcessTree();
        void AnalyzeHookTrustStatus();
        void AnalyzeAgentEventBoundaries();
        void DetermineUniqueFilterFields();
        void CalculateMalwareRatingIndex(bool refresh);
        void PerformMD5Whitelisting();
    }
}
