/*
 * Counts memory sections joined to MRI modules, grouped by trust status into positive, negative
 * and ignored factors, and publishes the three counts as chart slices. Missing session or database
 * state throws first. There is no try/catch, so query and parse errors reach the caller.
 */
using System;
using System.Reflection;
using System.Windows;

using System.Windows.Media;
using System.Windows.Threading;

using log4net;
using BelbeVia.Data;

namespace BelbeVia.UI.ViewModel
{
    public class SectionsInvestigativeNodeViewModel : DataBoundInvestigativeNodeViewModel
    {
        private static readonly ILog log = (log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

        public override void CalculateDataPoints()
        {
            if (Manager == null || Manager.CurrentSession == null)
            {
                throw new System.ApplicationException("Database not available");
            }

            IDatabaseInterface ids = Manager.CurrentSession.Database;

            if (ids == null || !ids.IsOpen)
            {
                throw new System.ApplicationException("Database not available or open");
            }

            // COUNT(*) counts join rows, so a section matched by two MRIModules rows with trusted
            // statuses adds 2. Sections with no module get a NULL status and are excluded.
            string highCount = "SELECT COUNT(*) FROM MemorySections sections LEFT OUTER JOIN MRIModules mri ON sections.ID = mri.MemorySectionId WHERE ( mri.TrustStatus = 'ImplicitlyTrusted' OR mri.TrustStatus = 'DigitallySignedAndVerified' OR mri.TrustStatus = 'UserTrusted' )";
            string lowCount = "SELECT COUNT(*) FROM MemorySections sections LEFT OUTER JOIN MRIModules mri ON sections.ID = mri.MemorySectionId WHERE ( mri.TrustStatus = 'Untrusted' OR mri.TrustStatus = 'UserUnTrusted' OR mri.TrustStatus = 'Injected' )";
            // A TrustStatus value not named in any of the three queries is counted in no slice.
            string unknownCount = "SELECT COUNT(*) FROM MemorySections sections LEFT OUTER JOIN MRIModules mri ON sections.ID = mri.MemorySectionId WHERE ( mri.TrustStatus = 'Ignored' OR mri.TrustStatus = 'Unknown' )";
            
            // Creates the bush converter to convert strings to brushes
            BrushConverter bc = new BrushConverter();

            DataPoints dp = new DataPoints();
            // Slice order is negative, positive, ignored, and each colour stays at the same
            // position as in the hooks chart.
            dp.Add(new DataPoint("Negative Factors", Double.Parse(ids.ExecuteScalar(lowCount).ToString()), "#d30600"));
            dp.Add(new DataPoint("Positive Factors", double.Parse(ids.ExecuteScalar(highCount).ToString()), "#00548b"));
            dp.Add(new DataPoint("Ignored Factors", Double.Parse(ids.ExecuteScalar(unknownCount).ToString()), "#223342"));

            DataPoints = dp;
        }
    }
}
