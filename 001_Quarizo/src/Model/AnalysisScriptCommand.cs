/*
 * Script command registered under the script.analysis subtype. It adds a nested string list for
 * field names that can start empty or copy any existing sequence.
 */
using System.Collections.Generic;

namespace Quarizo.Model
{
    /// <summary>
    /// Encapsulates the command to a script processor
    /// </summary>
    [DataFormat(VendorScopedSubType = "script.analysis")]
    public class AnalysisScriptCommand : ScriptCommand
    {

        public class FieldNameList : List<string>
        {
            public FieldNameList()
            {
            }

            public FieldNameList(IEnumerable<string> collection)
                : base(collection)
            {
            }
        }
    }
}
