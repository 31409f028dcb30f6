/*
 * A factory hands out an IDataUtility that does the data-side setup. The utility loads indicators
 * from a folder or a list of paths, maps audit files, schemas and audit types to generator names
 * or types, and reads the collection type from a database. It also builds script adapters from
 * indicator files or terms on top of a base script, and CreateScriptFile writes an adapter to a
 * named file.
 */
using System;
using System.Collections.Generic;
using log4net;
using ElleRia.Utils;


namespace BelbeVia.Data
{
    public interface IDataFactory
    {
        IDataUtility GetDataUtility();
    }

    public interface IDataUtility
    {
        void InitializeIndicators(string[] iocPaths);
        void InitializeIndicators(string folderPath);
        string GetGeneratorFromFileName(string file);
        Type GetTypeFromSchema(string file);
        string GetGeneratorFromType(AuditType auditType);
        CollectionType GetCollectionTypeFromDatabase(IDatabaseInterface database);
        IScriptBuilder GetScriptBuilder();
        IScriptAdapter CreateScriptAdapterFromIndicators(string iocDirectory, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false);
        IScriptAdapter CreateScriptAdapterFromIndicators(List<string> iocPaths, bool isIocOnly, IScriptAdapter baseScript, bool isRedlineOnly = false);
        IScriptAdapter CreateScriptAdapterFromIndicatorTerms(List<string> indicatorTerms, IScriptAdapter baseScript, bool isRedlineOnly = false);
        string CreateScriptFile(IScriptAdapter scriptAdapter, string scriptFilename);
    }

}
