/*
 * Writes a malware rating index report to a file as XML. An existing file causes an exception
 * unless overwrite is set, in which case the file is deleted first. The parent directory is
 * created if needed before XmlUtils.Serialize writes the report.
 */
using System;
using System.IO;
using ElleRia.Utils;

namespace BelbeVia
{
    public class XmlInvestigativeReportExporter : InvestigativeReportExporterBase
    {
        public override void ExportMalwareRatingIndexReport(MalwareRatingIndexReport report, string location, bool overwrite)
        {
            if (File.Exists(location) && !overwrite)
            {
                throw new ApplicationException(string.Format("{0} already exists.  To overwrite use the overwrite parameter", location));
            }

            if (File.Exists(location))
            {
                File.Delete(location);
            }
            String path = Path.GetDirectoryName(location);
            // For a bare file name such as "report.xml", GetDirectoryName returns an empty string,
            // so no directory is created and the file goes in the current directory.
            if (!Directory.Exists(path) && path != string.Empty)
            {
                Directory.CreateDirectory(path);
            }

            XmlUtils.Serialize(location, report);
        }
    }
}
