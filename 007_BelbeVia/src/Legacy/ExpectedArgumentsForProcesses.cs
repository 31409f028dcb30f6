/*
 * A list of rules with a case-insensitive lookup by process name: the getter returns the first
 * match or the default value, and the setter throws.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia.Legacy
{
    public class ExpectedArgumentsForProcesses : List<ExpectedArgumentsForProcessRule>
    {
        public new ExpectedArgumentsForProcessRule this[string process]
        {
            get { return Find(item => item.ProcessName.ToUpper() == process.ToUpper()); }
            set { throw new NotImplementedException(); }
        }
    }
}
