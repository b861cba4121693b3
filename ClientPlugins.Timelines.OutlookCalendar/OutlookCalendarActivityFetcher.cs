/*
 * Turns the Outlook calendars set on a timeline into activities for a range of day numbers, newest
 * first. Enumerate walks the days backwards and asks OutlookCalendarImporter.GetEvents for each
 * day's window. It yields the events sorted by end time. Groups and activities are made through
 * the entity factory for that timeline, and the global day-start shift sets where each window
 * begins and ends.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// This class is responsible to fetch activities from Microsoft Outlook.
    /// </summary>
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Initializes a new instance of the OutlookCalendarActivityFetcher class.
        /// </summary>
        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Enumerates activities, day by day from the end date back to the start date
        /// </summary>
        /// <param name="query">Search query</param>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Read once, at the first MoveNext of this iterator, so every day in one enumeration
            // uses the same shift.
            var timeSpan = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();

            // Inclusive and counting down: endDate 12 and startDate 10 query days 12, 11, then 10,
            // and a startDate above endDate yields nothing.
            for (var day = endDate; day >= startDate; day--)
            {
                var outlookCalendarTimeline = (OutlookCalendarTimeline) timeline;

                var startTime = day.AsStartDateTime(timeSpan);
                // The next day's shifted start closes the window, so the windows of consecutive
                // days meet without a gap.
                var endTime = (day + 1).AsStartDateTime(timeSpan);

                var events = OutlookCalendarImporter.GetEvents(
                    outlookCalendarTimeline.OutlookCalendars,
                    outlookCalendarTimeline.UseCategories,
                    () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                    () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                    startTime,
                    endTime,
                    timeSpan
                );

                foreach (var e in events.OrderByDescending(a => a.EndTime))
                {
                    yield return e;
                }
            }
        }
    }
}
