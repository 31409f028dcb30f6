/*
 * Enumerations for grid edit phases, indicator issue severity, load-configuration steps, and MRI
 * badge fill levels plus a flagged state, each starting with a member meaning none or not yet set.
 */
using System;

namespace BelbeVia.UI.ViewModel
{
    public enum EditMode
    {
        Unknown,

        Start,
        Commit,
        Cancel
    }

    public enum IndicatorIssueType
    {
        None,

        Error,
        Warning
    }

    public enum LoadConfigurationState
    {
        Unitialized,

        IOCSelection,
        ConfirmConfiguration
    }

    public enum MRIBadgeStatus
    {
        Empty,

        Quarter,
        Half,
        ThreeQuarters,
        Full,

        Flagged,
    }
}
