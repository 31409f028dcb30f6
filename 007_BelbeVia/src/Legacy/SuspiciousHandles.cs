/*
 * A named list type for handle rules, adding nothing to List.
 */
using System.Collections.Generic;

namespace BelbeVia.Legacy
{
    public class SuspiciousHandles : List<SuspiciousHandleRule>
    {
    }
}
