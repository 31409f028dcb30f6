/*
 * Declares progress and analysis contracts. IProgressProvider raises Progress; IAnalysisDependent
 * tracks which AnalysisType values a consumer needs and whether they are done.
 * IAnalysisInformation carries session context such as collection type, audit and memory image
 * locations, modules, script adapter and issues.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia
{
    public delegate void ProgressEventHandler(object obj, ProgressEventArgs args);

    public interface IProgressProvider
    {
        event ProgressEventHandler Progress;
    }
}

namespace BelbeVia.Data
{
    public interface IAnalysisDependent
    {
        bool AnalysisCompleted { get; set; }
        List<AnalysisType> AnalysisDependencies { get; set; }
        void RefreshAnalysisDependencies();
        void CheckAnalysisDependencies();
    }

    public interface IAnalysisInformation
    {
        CollectionType CollectionType { get; set; }
        string MemoryImageLocation { get; set; }
        string AuditLocation { get; set; }
        bool ProcessDigitalSignaturesAvailable { get; set; }
        AnalysisSessionModules AuditModules { get; set; }
        IScriptAdapter ScriptAdapter { get; set; }
        AuditIssues Issues { get; set; }
    }
}
