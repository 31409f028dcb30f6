/*
 * Counts MRIScores rows in three score bands and publishes them as High, Medium and Low chart
 * slices. It runs the base calculation first, then throws if the session or the open database is
 * missing. There is no try/catch, so query and parse errors reach the caller.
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
    public class ProcessInvestigativeNodeViewModel : DataBoundInvestigativeNodeViewModel
    {
        private static readonly ILog log = (log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType));

        public override void CalculateDataPoints()
        {
            base.CalculateDataPoints();

            if(Manager==null||Manager.CurrentSession==null)
            {
                throw new System.ApplicationException("Database not available");
            }

            IDatabaseInterface ids = Manager.CurrentSession.Database;

            if (ids == null || !ids.IsOpen)
            {
                throw new System.ApplicationException("Database not available or open");
            }

            // The bands do not overlap: a score of 62 counts as High, 61 or 1 as Medium, and 0 or
            // below as Low. A NULL score matches none of the bands.
            string high = "SELECT Count(*) FROM MRIScores mri WHERE mri.Score >= 62;";
            string unknown = "SELECT Count(*) FROM MRIScores mri WHERE mri.Score < 62 AND mri.Score > 0;";
            string low = "SELECT Count(*) FROM MRIScores mri WHERE mri.Score <= 0;";

            // Creates the bush converter to convert strings to brushes
            BrushConverter bc = new BrushConverter();

            DataPoints dp = new DataPoints();
            dp.Add(new DataPoint("High", Double.Parse(ids.ExecuteScalar(high).ToString()), "#d30600"));
            dp.Add(new DataPoint("Medium", double.Parse(ids.ExecuteScalar(unknown).ToString()), "#00548b"));
            dp.Add(new DataPoint("Low", Double.Parse(ids.ExecuteScalar(low).ToString()), "#223342"));

            // Replaced only after all three counts parse, so a failed query leaves the old points
            // in place.
            DataPoints = dp;
        }
    }
}
