/*
 * Lists a Google Calendar timeline's activities newest first by asking the importer for one day at
 * a time. Each day's window runs from that day's start to the next day's start, both moved by the
 * global day start shift. The importer gets factory callbacks so the groups and activities it
 * builds belong to the requested timeline.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Plugins.Activities;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
            _globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // The shift is read once per enumeration, so every day in the range uses the same
            // setting.
            var dayStartShiftTimeSpan = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();
            // Walking backwards from endDate yields later days first; if startDate exceeds
            // endDate, nothing is returned.
            for (var currentDate = endDate; currentDate >= startDate; currentDate--)
            {
                // The timeline must be a GoogleCalendarTimeline, otherwise the cast throws
                // InvalidCastException.
                var activities = _googleCalendarImporter
                    .GetEvents(((GoogleCalendarTimeline) timeline).TimelineKey,
                        () => _timelineEntityFactory.Create<Group>(timeline),
                        () => _timelineEntityFactory.Create<Activity>(timeline),
                        ((GoogleCalendarTimeline) timeline).CalendarsToShow, currentDate.AsStartDateTime(dayStartShiftTimeSpan),
                        (currentDate + 1).AsStartDateTime(dayStartShiftTimeSpan))
                    .OrderByDescending(a => a.EndTime);
                foreach (var activity in activities)
                {
                    // Because this is an iterator, each day's import runs only when the caller
                    // reaches that day.
                    yield return activity;
                }
            }
        }
    }
}
