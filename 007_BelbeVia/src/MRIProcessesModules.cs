/*
 * Named list types for process and module score entries, adding nothing to List.
 */
using System.Collections.Generic;

namespace BelbeVia
{
    public class MalwareRatingIndexProcessScoreEntries : List<MalwareRatingIndexProcessScoreEntry>
    {
    }

    public class MalwareRatingIndexModuleScoreEntries : List<MalwareRatingIndexModuleScoreEntry>
    {
    }
}
