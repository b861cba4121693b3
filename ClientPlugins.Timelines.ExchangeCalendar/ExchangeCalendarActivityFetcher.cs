/*
 * Turns calendar appointments within a range of whole days into Activity entities for one
 * timeline, as a lazy iterator. Enumerate widens the integer start and end dates to cover full
 * days. It asks the calendar service for appointments in that span and reorders them so the latest
 * end time comes first. Each appointment becomes an activity whose group is keyed by its subject
 * and which carries string attributes. If GetExchangeService returns null, the sequence is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Attributes;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalenderService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(
            ITimelineEntityFactory timelineEntityFactory,
            Office365Credentials credentials,
            Office365CalendarService office365CalenderService,
            IPE iIpe,
            GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            this.office365CalenderService = office365CalenderService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            // Entities are bound to a new Timeline that holds only the caller's Guid, so the
            // activities and groups created below reference this object rather than the caller's
            // instance.
            var currentTimeline = new Timeline
            {
                Guid = timeline.Guid
            };

            var exchService = GetExchangeService();

            // The end date is pushed to 23:59:59 so the final day is included in full: an endDate
            // for one day gives that day at 00:00 plus 23:59:59.
            var currentEndTime = ManicTimeDateTimeHelper.GetDateTimeFromDate(endDate).Add(new TimeSpan(23, 59, 59));
            var currentStartTime = ManicTimeDateTimeHelper.GetDateTimeFromDate(startDate);

            // Because this is an iterator, the check only runs on the first MoveNext. A null
            // service then ends the sequence with no items instead of throwing.
            if (exchService == null)
                yield break;

            var items = office365CalenderService.GetAppointmentsSortedByUpdateDate(exchService, currentStartTime, currentEndTime, null);

            // Sorting by EndTime descending replaces the service's update-date order, so the
            // appointment that ends latest is yielded first.
            items = items.OrderByDescending(a => a.EndTime);
            foreach (var item in items)
            {
                // The group Id is the appointment subject, so appointments with equal subjects get
                // groups with the same Id.
                yield return timelineEntityFactory.Create<Activity>(currentTimeline).With(
                    a =>
                    {
                        a.StartTime = item.StartTime;
                        a.EndTime = item.EndTime;
                        a.Group = timelineEntityFactory.Create<Group>(currentTimeline).With(
                            b => { b.Id = item.Subject; });
                        a.Payload = ExchangeCalendarLoaderPluginConstants.ExchangeCalendarSensor;
                        // Attributes are reset to null before the string attributes are applied.
                        a.Attributes = null;
                        // Categories are joined with ", ", so ["A","B"] is stored as "A, B".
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
                    });
            }
        }
    }
}
