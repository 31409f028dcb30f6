/*
 * One entry of analysis output, made of a type, an optional time and details text, listed under
 * AlertInfo.AnalysisDetails.
 */
using System;
namespace BelbeVia
{
    public class AnalysisDetails
    {
        public AnalysisDetails()
        {
        }

        public string Type
        {
            get;
            set;
        }

        public DateTime? Time
        {
            get;
            set;
        }

        public string Details
        {
            get;
            set;
        }
    }
}
