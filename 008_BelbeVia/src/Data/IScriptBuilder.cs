/*
 * Creates script adapters from indicator files, indicator terms, script files, batch results or
 * audit module sets, optionally on top of a base script, and validates indicators against module
 * sets for a load configuration mode.
 */
using System.Collections.Generic;

namespace BelbeVia.Data
{
    /// <summary>
    /// Outcome of checking an indicator term; Unknown is zero, so an unset value reads as
    /// unclassified.
    /// </summary>
    public enum IndicatorTermValidationType
    {
        Unknown = 0,
        Supported = 1,
        NotCollected = 2,
        Unsupported = 3
    }

    public interface IScriptBuilder
    {
        IScriptAdapter MergeScriptAdapters(IScriptAdapter thisScript, IScriptAdapter thatScript);

        /// <summary>
        /// Takes a directory of indicators here and a list of paths in the next overload;
        /// isRedlineOnly defaults to false in every method that takes it.
        /// </summary>
        IScriptAdapter CreateScriptAdapterFromIndicators(string iocDirectory, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false);
        IScriptAdapter CreateScriptAdapterFromIndicators(List<string> iocPaths, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false);

        IScriptAdapter CreateScriptAdapterFromIndicatorTerms(List<string> indicatorTerms, IScriptAdapter baseScript, bool isRedlineOnly = false);
       
        IScriptAdapter BuildScriptAdapterFromScriptFile(string scriptLocation, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false);
        IScriptAdapter BuildScriptAdapterFromBatchResult(string batchresultPath, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false);

        /// <summary>
        /// These two return only the module set, which BuildScriptAdapterFromAuditModules accepts
        /// to produce an adapter.
        /// </summary>
        AnalysisSessionModules GetModulesFromBatchResultFile(string batchResultPath);
        AnalysisSessionModules GetModulesFromScriptFile(string scriptLocation);
        IScriptAdapter BuildScriptAdapterFromAuditModules(AnalysisSessionModules auditModules, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false);
        /// <summary>
        /// Unlike the other builders, this takes only session audit modules, with no base script or
        /// flags.
        /// </summary>
        IScriptAdapter BuildScriptAdapterFromSessionAuditModules(AuditData.SessionAuditModules auditModules);

        
        IndicatorValidationResults GetValidIndicatorTerms(string iocDirectory, string batchResultPath, LoadConfigurationMode mode);
        IndicatorValidationResults GetValidIndicatorTerms(string[] iocPaths, string batchResultPath, LoadConfigurationMode mode);
        
        
        /// <summary>
        /// Four overloads cover each pairing of a directory or path array with either kind of
        /// module set.
        /// </summary>
        List<IocValidationResult> GetIndicatorValidationResults(string iocDirectory, AnalysisSessionModules auditModules, LoadConfigurationMode mode);
        List<IocValidationResult> GetIndicatorValidationResults(string iocDirectory, AuditData.SessionAuditModules auditModules, LoadConfigurationMode mode);
        List<IocValidationResult> GetIndicatorValidationResults(string[] iocPaths, AnalysisSessionModules auditModules, LoadConfigurationMode mode);
        List<IocValidationResult> GetIndicatorValidationResults(string[] iocPaths, AuditData.SessionAuditModules auditModules, LoadConfigurationMode mode);
    }
}
