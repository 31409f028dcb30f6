/*
 * Pairs a FilterOperator with the name shown for it; FilterOpInfoList is a plain list of such
 * pairs.
 */
using System;
using System.Collections.Generic;

namespace BelbeVia
{
    public class FilterOpInfo
    {
        private FilterOperator op;
        private string displayName;

        /// <summary>
        /// Leaves Op at Equal, the enum's first and default member, and DisplayName null until set.
        /// </summary>
        public FilterOpInfo() { }

        public FilterOpInfo(String displayName, FilterOperator op)
        {
            this.DisplayName = displayName;
            this.Op = op;
        }

        public FilterOperator Op
        {
            get
            {
                return op;
            }
            set
            {
                op = value;
            }
        }

        public string DisplayName
        {
            get
            {
                return displayName;
            }
            set
            {
                displayName = value;
            }
        }

    }

    public class FilterOpInfoList : List<FilterOpInfo>
    {
        public FilterOpInfoList() : base() { }
    }

}
