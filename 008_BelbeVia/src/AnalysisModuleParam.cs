/*
 * Holds one named parameter value for an analysis module, plus a list of them that can be looked
 * up by name.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia
{
    public class AnalysisModuleParam
    {
        // String
        public string ParamName { get; set; }

        public object ParamValue { get; set; }

        public AnalysisModuleParam()
        {
        }
    }

    public class AnalysisModuleParams : List<AnalysisModuleParam>
    {
        /// <summary>
        /// Returns the first entry whose name matches exactly and case-sensitively, or null when no
        /// entry matches.
        /// </summary>
        public AnalysisModuleParam this[string paramName]
        {
            get { return Find((AnalysisModuleParam moduleParam) => moduleParam.ParamName == paramName); }
        }
    }
}
