/*
 * A rule list whose string indexer finds the first rule by case-insensitive process name;
 * assigning through that indexer throws.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia.Legacy
{
    public class ExpectedPathsForProcesses : List<ExpectedPathsForProcessRule>
    {
        public new ExpectedPathsForProcessRule this[string process]
        {
            get { return Find(item => item.ProcessName.ToUpper() == process.ToUpper()); }
            set { throw new NotImplementedException(); }
        }
    }
}
