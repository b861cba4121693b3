/*
 * Loads calendar appointments for a day view on a worker thread and reports them through a
 * callback. BeginLoad first reports every requested timeline with a null result. It then queries
 * the service once per timeline, using the local range converted to UTC, and builds activities
 * grouped by subject with string attributes. It finishes by invoking the callback a second time
 * with all results. If GetExchangeService returns null, the work item ends before that second
 * callback, so the caller only receives the null placeholders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Attributes;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class ExchangeCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarDayViewLoader(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE iIpe,
            GlobalAppSettings globalAppSettings
        )
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // ThreadHelper runs the body on a worker thread, so BeginLoad returns immediately and
            // both callbacks are invoked from that thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                // Every requested timeline is mapped to null and reported at once. The view
                // therefore learns which timelines are pending before the slow fetch starts.
                var dictionaryWithEmptyData = timelinesWithTimestamps.Keys.Select(a => a)
                    .ToDictionary(a => a, a => (DayViewLoadResult) null);

                onLoadComplete?.Invoke(dictionaryWithEmptyData, null);


                var timelines = timelinesWithTimestamps.Keys.Select(a => a).ToList();

                var resultList = new Dictionary<Timeline, DayViewLoadResult>();

                var exchService = GetExchangeService();


                // The local bounds are converted to UTC before querying. For example, local 09:00
                // at UTC+2 becomes 07:00 UTC.
                var fromUtcTime = fromLocalTime.ToUniversalTime();
                var toUtcTime = toLocalTime.ToUniversalTime();

                foreach (var timeline in timelines)
                {
                    // A Timeline copy holding only the Guid is what the created activities and
                    // groups reference.
                    var currentTimeline = new Timeline
                    {
                        Guid = timeline.Guid
                    };

                    // This return exits the whole work item, not just the loop. With zero
                    // timelines the check is never reached, and an empty result is reported.
                    if (exchService == null)
                        return;

                    // The query runs inside the loop with the same bounds every time, so each
                    // timeline receives its own set of entities for the same appointments.
                    var items = office365CalenderService.GetAppointmentsSortedByUpdateDate(exchService, fromUtcTime,
                        toUtcTime, null);

                    // ToArray builds every entity here on the worker thread before the results are
                    // handed over. No end-time sort is applied, so activities keep the order the
                    // service returned.
                    var activities = items.Select(item => timelineEntityFactory.Create<Activity>(currentTimeline).With(
                        a =>
                        {
                            a.StartTime = item.StartTime;
                            a.EndTime = item.EndTime;
                            a.Group = timelineEntityFactory.Create<Group>(currentTimeline).With(
                                b => { b.Id = item.Subject; });
                            a.Payload = ExchangeCalendarLoaderPluginConstants.ExchangeCalendarSensor;
                            a.Attributes = null;
                            a.SetStringAttributes(
                                new[]
                                {
                                    new StringAttributeKey(ExchangeCalendarLoaderPluginConstants.ExchangeCalendarSensor,
                                        globalAppSettings.CurrentUsername),
                                    new StringAttributeKey(ExchangeCalendarLoaderPluginConstants.SubjectAttribute, item.Subject),
                                    new StringAttributeKey(ExchangeCalendarLoaderPluginConstants.LocationAttribute, item.Location),
                                    new StringAttributeKey(ExchangeCalendarLoaderPluginConstants.ParticipantsAttribute,
                                        office365CalenderService.GetParticipants(item.Optional)),
                                    new StringAttributeKey(ExchangeCalendarLoaderPluginConstants.ResourcesAttribute,
                                        office365CalenderService.GetResources(item.Optional)),
                                    new StringAttributeKey(ExchangeCalendarLoaderPluginConstants.CategoriesAttribute,
                                        string.Join(", ", item.Optional.Categories))
                                });
                        })).ToArray();

                    // Each result holds the activities, an empty folder array and null as the
                    // third argument.
                    resultList[timeline] = new DayViewLoadResult(activities, new Folder[0], null);
                }

                // The second callback replaces the placeholders with the full results and passes
                // no exception.
                onLoadComplete?.Invoke(resultList, null);
            });
        }
    }
}
