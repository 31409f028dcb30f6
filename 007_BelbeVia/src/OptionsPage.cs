using System.ComponentModel;

namespace BelbeVia.UI.ViewModel
{
    /// <summary>
    /// The Description text is the label shown for each page. FileLocations has no label, and
    /// SetPage treats it like FileLocationsPage.
    /// </summary>
    public enum OptionsPage
    {
        [Description("File Locations")]
        FileLocationsPage,

        [Description("Acquisition")]
        ScriptPage,

        [Description("Whitelist")]
        WhitelistPage,

        [Description("Timeline")]
        TimelinePage,

        [Description("Tags")]
        TagPage,

        [Description("General")]
        GeneralPage,

        [Description("Expected Arguments")]
        ExpectedArgsPage,

        [Description("Expected Users")]
        ExpectedUsersPage,

        [Description("Expected Paths")]
        ExpectedPathsPage,

        [Description("Suspicious Imports")]
        SuspiciousImportsPage,

        [Description("Suspicious Handles")]
        SuspiciousHandlesPage,

        FileLocations
    }
}
