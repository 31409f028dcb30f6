/*
 * A named list type for import-package rules, adding nothing to List.
 */
using System.Collections.Generic;

namespace BelbeVia.Legacy
{
    public class SuspiciousImportPackages : List<SuspiciousImportPackageRule>
    {
    }
}
