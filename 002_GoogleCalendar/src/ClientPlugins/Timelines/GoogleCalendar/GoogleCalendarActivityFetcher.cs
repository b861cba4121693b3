using System.Collections.Generic;
using System.Linq;
using Oblatix.ManicTime.Client.Plugins;
using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Groups;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShift;
using Oblatix.ManicTime.Plugins.Activities;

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
            var dayStartShiftTimeSpan = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();
            for (var currentDate = endDate; currentDate >= startDate; currentDate--)
            {
                var activities = _googleCalendarImporter
                    .GetEvents(((GoogleCalendarTimeline) timeline).TimelineKey,
                        () => _timelineEntityFactory.Create<Group>(timeline),
                        () => _timelineEntityFactory.Create<Activity>(timeline),
                        ((GoogleCalendarTimeline) timeline).CalendarsToShow, currentDate.AsStartDateTime(dayStartShiftTimeSpan),
                        (currentDate + 1).AsStartDateTime(dayStartShiftTimeSpan))
                    .OrderByDescending(a => a.EndTime);
                foreach (var activity in activities)
                {
                    yield return activity;
                }
            }
        }
    }
}
