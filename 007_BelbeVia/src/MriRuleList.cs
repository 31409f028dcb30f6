/*
 * Indexes rules by Uid: reading returns the first match or null; writing removes every match, then
 * appends a non-null value at the end.
 */
using System.Collections.Generic;

namespace BelbeVia
{
    public class MriRuleList : List<MriRule>
    {
        public MriRule this[string uid]
        {
            get
            {
                return this.Find(item => item.Uid == uid);
            }
            set
            {
                this.RemoveAll(item => item.Uid == uid);
                if (value != null) this.Add(value);
            }
        }
    }
}
