/*
 * Builds three chart slices that count hooks by trust status, taken from the current session's
 * open database, and publishes them by replacing the DataPoints property. If the manager or
 * session is missing, or the database is missing or closed, it throws before running any query.
 * Errors during the queries or the parsing are logged at debug level and swallowed, so the
 * previous DataPoints stay in place.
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
    public class HooksInvestigativeNodeViewModel : DataBoundInvestigativeNodeViewModel
    {
        private static readonly ILog log = (log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));
       
        public override void CalculateDataPoints()
        {
            if(Manager == null||Manager.CurrentSession == null)
            {
                throw new System.ApplicationException("Database not available");
            }

            IDatabaseInterface ids = Manager.CurrentSession.Database;

            if (ids == null || !ids.IsOpen)
            {
                throw new System.ApplicationException("Database not available or open");
            }

            try
            {
                // The left join gives hooks with no HookTrustStatus row a NULL TrustStatus, which
                // no WHERE clause matches, so such hooks appear in none of the three counts.
                string highCount = "SELECT COUNT( * ) FROM Hooks hooks LEFT OUTER JOIN HookTrustStatus trust ON trust.HookId = hooks.ID WHERE (trust.TrustStatus = 'DigitallySignedAndVerified');";
                string lowCount = "SELECT COUNT( * ) FROM Hooks hooks LEFT OUTER JOIN HookTrustStatus trust ON trust.HookId = hooks.ID WHERE (trust.TrustStatus = 'Untrusted');";
                string unknownCount = "SELECT COUNT( * ) FROM Hooks hooks LEFT OUTER JOIN HookTrustStatus trust ON trust.HookId = hooks.ID WHERE (trust.TrustStatus = 'Unknown');";

                // Creates the bush converter to convert strings to brushes
                BrushConverter bc = new BrushConverter();

                // The order of the Add calls sets the slice order: Untrusted, then verified, then
                // undetermined. Each count is parsed from the scalar's string form, so a result of
                // 7 becomes 7.0.
                DataPoints dp = new DataPoints();
                dp.Add(new DataPoint("Untrusted", Double.Parse(ids.ExecuteScalar(lowCount).ToString()), "#d30600"));
                dp.Add(new DataPoint("Digitally Signed and Verified", double.Parse(ids.ExecuteScalar(highCount).ToString()), "#00548b"));
                dp.Add(new DataPoint("Undetermined", Double.Parse(ids.ExecuteScalar(unknownCount).ToString()), "#223342"));

                // Assigned only after all three queries and parses succeed, so a failure never
                // publishes a partial set.
                DataPoints = dp;
            }
            catch (System.Exception e)
            {
                // Only errors inside the try are swallowed here; the guard exceptions above still
                // reach the caller.
                log.DebugFormat("Hooks data not available to create graph: {0}", e.Message);
            }
        }
    }
}
