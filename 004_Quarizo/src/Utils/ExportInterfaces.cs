using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Quarizo.Model;

namespace Quarizo
{
    /// <summary>
    /// A command configured by name/value settings.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Gets or sets the settings of the command.
        /// </summary>
        NameValueCollection Settings { get; set; }
    }

    /// <summary>
    /// A command that exports a list of indicators to a stream.
    /// </summary>
    public interface IIocListExportCommand
    {
        /// <summary>
        /// Gets or sets the indicators to export.
        /// </summary>
        IList<IndicatorOfCompromise> IocsToExport { get; set; }

        /// <summary>
        /// Gets or sets the stream the export is written to.
        /// </summary>
        StreamWriter OutputStream { get; set; }
    }
}
