/*
 * Selects how a session's configuration is loaded; Unitialized is zero, so an unset value reads as
 * that.
 */
namespace BelbeVia.Data
{
    public enum LoadConfigurationMode
    {
        Unitialized = 0,
        AnalyzeAuditDirectory = 1,
        AnalyzeLocalAudit = 2,
        AnalyzeImage = 3,
        IOCCollector = 4,
        ComprehensiveCollector = 5,
        StandardCollector = 6,
        FollowUpIOC = 7,
        AnalyzeAuditDirectoryFromCmdLine = 8,

    }
}
