/*
 * Runs MD5 whitelist analysis over a database using a whitelisting engine, and reports progress
 * and whether results are current.
 */
namespace BelbeVia.Data
{
    public interface IWhitelistingAnalysisEngine
        : IProgressProvider
    {
        IDatabaseInterface Database { get; set; }
        IWhitelistingEngine Whitelist { get; set; }

        bool IsWhitelistReady { get; }

        void PerformMD5WhitelistAnalysis();

        bool IsMD5WhitelistingUpToDate();
    }
}
