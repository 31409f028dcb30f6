using System;
using System.IO;
using System.Linq;
using BelbeVia;
using BelbeVia.Data;
using BelbeVia.Data.SQLite;
using ElleRia.Utils;
using Xunit;

namespace Security.Tests.BelbeVia
{
    /// <summary>Timeline configuration: fields, time wrinkles and crunches, their filters and their stored XML.</summary>
    public class TimelineTests
    {
        /// <summary>
        /// Each point's window runs from 5 minutes before its timestamp to 10 minutes after.
        /// </summary>
        private static TimeWrinkleDataPoint Point(DateTime at, bool enabled)
        {
            return new TimeWrinkleDataPoint
            {
                FieldName = "File/Created",
                Enabled = enabled,
                TimeStamp = at,
                LowerTimeSpan = TimeSpan.FromMinutes(5),
                UpperTimeSpan = TimeSpan.FromMinutes(10)
            };
        }

        [Fact]
        public void Wrinkle_FilterIsWindowAroundEnabledPoints()
        {
            TimelineManager manager = new TimelineManager();
            TimeWrinkle wrinkle = new TimeWrinkle();
            wrinkle.WrinkleDataPoints.Add(Point(new DateTime(2013, 12, 10, 13, 0, 0), true));
            wrinkle.WrinkleDataPoints.Add(Point(new DateTime(2014, 1, 1, 0, 0, 0), false));
            manager.TimeWrinkles.Wrinkles.Add(wrinkle);

            // Only the enabled point gives a window: 13:00 - 5 min = 12:55 and 13:00 + 10 min =
            // 13:10. The timestamp is written as given, with no time-zone shift.
            ComplexFilterSpec all = manager.TimeWrinkles.GetTimeWrinkleFilter();
            // There is one inner filter per wrinkle, and the windows inside it are OR-ed.
            ComplexFilterSpec one = (ComplexFilterSpec)Assert.Single(all.Filters);
            TwoValueFilterSpec window = (TwoValueFilterSpec)Assert.Single(one.Filters);
            Assert.Equal(FilterCondition.OR, one.FilterCondition);
            Assert.Equal(FilterOperator.Between, window.FilterOperator);
            Assert.Equal("EventTimestamp", window.FilterField);
            Assert.Equal("2013-12-10 12:55:00Z", window.FilterFirstValue);
            Assert.Equal("2013-12-10 13:10:00Z", window.FilterSecondValue);
        }

        /// <summary>A crunch hides one event type in the minute around its timestamp.</summary>
        [Fact]
        public void Crunch_FilterExcludesTypeInItsMinute()
        {
            TimeCrunch crunch = new TimeCrunch();
            // The third argument is the event type that is hidden; 10:04:30 gives the minute from
            // 10:04:00 to 10:05:00.
            crunch.CrunchDataPoints.Add(new TimeCrunchDataPoint(new DateTime(2013, 12, 10, 10, 4, 30), "EventTimestamp", "File/Created", "EventType"));

            ComplexFilterSpec point = (ComplexFilterSpec)Assert.Single(crunch.GetTimeCrunchFilter().Filters);
            // Negate turns the match into an exclusion of that type in that minute.
            Assert.True(point.Negate);
            // The type test comes first and the minute second; the casts depend on that order.
            SimpleFilterSpec type = (SimpleFilterSpec)point.Filters[0];
            TwoValueFilterSpec minute = (TwoValueFilterSpec)point.Filters[1];
            Assert.Equal("= {value}", EnumUtils.GetEnumStringValue(type.FilterOperator));
            Assert.Equal("File/Created", type.FilterValue);
            Assert.Equal("2013-12-10 10:04:00Z", minute.FilterFirstValue);
            Assert.Equal("2013-12-10 10:05:00Z", minute.FilterSecondValue);
        }

        /// <summary>The configuration is stored in the session database when the manager's database changes, and
        /// read back when a manager is given that database: fields, wrinkles and crunches come back.</summary>
        [Fact]
        public void Configuration_IsStoredInTheSessionDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bv-timeline-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (IDatabaseInterface db = new SQLiteFactory().GetDatabaseInterface())
                {
                    db.Open(Path.Combine(dir, "session.mans"), true);
                    TimelineManager manager = new TimelineManager();
                    manager.Database = db;
                    manager.FieldSettings["File/Accessed"].FieldValue = true;
                    TimeWrinkle wrinkle = new TimeWrinkle { Description = "logon" };
                    wrinkle.WrinkleDataPoints.Add(Point(new DateTime(2013, 12, 10, 13, 0, 0), true));
                    manager.TimeWrinkles.Wrinkles.Add(wrinkle);
                    manager.TimeCrunch.CrunchDataPoints.Add(new TimeCrunchDataPoint(new DateTime(2013, 12, 10, 10, 4, 30), "EventTimestamp", "Process/StartTime", "EventType"));
                    // Moving Database away from db is what stores the configuration there; without
                    // it the second manager reads nothing back.
                    manager.Database = null;

                    TimelineManager stored = new TimelineManager();
                    stored.Database = db;
                    // Every default field comes back, not only the one that was changed.
                    Assert.Equal(manager.DefaultFieldSettings.Count, stored.FieldSettings.Count);
                    Assert.True(stored.FieldSettings["File/Accessed"].FieldValue);
                    Assert.Equal(AuditType.Files, stored.FieldSettings["File/Accessed"].FieldType);
                    TimeWrinkleDataPoint point = stored.TimeWrinkles.Wrinkles.Single().WrinkleDataPoints.Single();
                    // The window spans survive the round trip.
                    Assert.Equal(TimeSpan.FromMinutes(10), point.UpperTimeSpan);
                    Assert.Equal("Process/StartTime", stored.TimeCrunch.CrunchDataPoints.Single().Field);
                }
            }
            finally
            {
                // The using block has closed the database by now, so its file can be deleted; the
                // finally clears the folder even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
