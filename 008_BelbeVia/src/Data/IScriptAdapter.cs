/*
 * Wraps a collection script that can be written to a file, compared with another adapter, fixed or
 * merged from it, validated, and reported as changed through the Modified event.
 */
using System;

namespace BelbeVia.Data
{
    public interface IScriptAdapter
    {
        string ImageLocation { get; set; }
        bool FromImage { get; set; }
        bool RedlineOnly { get; set; }

        string CreateScriptFile(IDataUtility dataUtility, string scriptFilename);

        event EventHandler Modified;
        void OnModified();

        ScriptConfigDiffResults GetDiff(IScriptAdapter that);
        FilterDiffResults GetFilterDiff(IScriptAdapter that);
        void FixScript(IScriptAdapter that);
        void MergeScripts(IScriptAdapter that);

        bool IsValid { get; set; }

        void ValidateScript();
    }
}
