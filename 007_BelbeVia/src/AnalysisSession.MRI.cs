/*
 * Carries two conflicting MriRule values, MyRule and TheirRule, to an event handler, with a
 * publicly settable ResultingRule for the outcome.
 */
using System;

using BelbeVia.Data;


namespace BelbeVia
{
    public class MRIConflictResolutionEventArgs : EventArgs
    {
        public MRIConflictResolutionEventArgs(MriRule mine, MriRule their)
        {
            MyRule = mine;
            TheirRule = their;
        }

        public MriRule MyRule { get; private set; }
        public MriRule TheirRule { get; private set; }
        public MriRule ResultingRule { get; set; }
    }
}
