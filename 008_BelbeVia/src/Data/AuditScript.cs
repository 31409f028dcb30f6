/*
 * Defines result types for comparing module configuration. Each module has a list of parameters,
 * and each parameter holds an expected and an actual value. Each module also has its filter
 * settings. Every collection can be searched by name.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia.Data
{
    public class ScriptConfigDiffResult
    {
        public string ModuleName { get; set; }

        public ScriptConfigParamters ConfigParamters { get; set; }
    }

    public class ScriptConfigDiffResults : List<ScriptConfigDiffResult>
    {

        public ScriptConfigDiffResult this[string moduleName]
        {
            // Equals is called on each stored ModuleName. An entry with a null name that is
            // reached before a match throws NullReferenceException. The lookup returns null when
            // nothing matches.
            get { return this.Find((auditScript) => auditScript.ModuleName.Equals(moduleName)); }
        }

    }

    public class FilterDiffResult
    {
        public string ModuleName { get; set; }

        /// <summary>
        /// Defaults to false, so a new result shows the module filter as disabled until it is set.
        /// </summary>
        public bool IsModuleFilterEnabled = false;
        public string ModuleFilter;
    }

    public class FilterDiffResults : List<FilterDiffResult>
    {

        public FilterDiffResult this[string moduleName]
        {
            get { return this.Find((filterDiff) => filterDiff.ModuleName.Equals(moduleName)); }
        }

    }


    public class ScriptConfigParamters : List<ScriptConfigParamter>
    {
        public ScriptConfigParamter this[string parameterName]
        {
            // Uses the same search as the module lookups, so a null ParamterName reached before a
            // match throws.
            get { return this.Find((auditScriptParam) => auditScriptParam.ParamterName.Equals(parameterName)); }
        }
    }

    public class ScriptConfigParamter
    {
        public string ParamterName { get; set; }

        public object ExpectedParameterVale { get; set; }

        public object ActualParameterVale { get; set; }
    }
}
