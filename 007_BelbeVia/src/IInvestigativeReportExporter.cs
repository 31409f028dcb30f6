namespace BelbeVia
{
    /// <summary>
    /// Writes a malware rating index report to a file in one format; InvestigativeReportExporterBase keeps one
    /// exporter of each kind.
    /// </summary>
    public interface IInvestigativeReportExporter
    {
        /// <summary>
        /// Writes the report to location; an existing file there is replaced only when overwrite is set.
        /// </summary>
        void ExportMalwareRatingIndexReport(MalwareRatingIndexReport report, string location, bool overwrite);
    }
}
