/*
 * Event data that carries which analysis type an event refers to.
 */
using System;

namespace BelbeVia.Data
{
    public class AnalysisCompletedEventArgs : EventArgs
    {
        public AnalysisType Analysis { get; set; }
    }
}
