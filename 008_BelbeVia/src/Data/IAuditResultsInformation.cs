/*
 * Contract for what ParseAuditResults gathers from an audit results location: module info and
 * config paths, result and issue files with maps from each file to its generator, the generators
 * found, collection type, script adapter, signature availability and memory image location. A
 * duplicate-module exception and a general exception are held as properties for callers to
 * inspect.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

using log4net;
using ElleRia.Utils;


namespace BelbeVia.Data
{
    public interface IAuditResultsInformation
    {
        bool IsAuditModuleInfoAvailable { get; set; }
        string AuditModuleInfoPath { get; set; }
        string AuditModuleConfigPath { get; set; }
        string AuditResultsLocation { get; set; }
        AnalysisSessionModules AuditModules { get; set; }
        IScriptAdapter ScriptAdapter { get; set; }
        CollectionType DataCollectionType { get; set; }
        DuplicateModuleException DuplicateAuditModuleException { get; set; }
        Exception AuditResultException { get; set; }
        string MemoryImageLocation { get; set; }
        List<string> IssueFiles { get; set; }
        List<string> AuditResultFiles { get; set; }
        bool IsDigitalSignatureAvailable { get; set; }
        List<string> AvailableGenerators { get; set; }
        Dictionary<string, string> AuditFilesToGeneratorMap { get; set; }
        Dictionary<string, string> IssueFilesToGeneratorMap { get; set; }
        void ParseAuditResults(string auditLocation);
    }
}
