/*
 * Converts Google Calendar API events into a local event model with start, end, text fields and an
 * all-day flag. When an event gives no time of day, its date-only form is used instead.
 */
using System;
using System.Globalization;
using Google.Apis.Calendar.v3.Data;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class CalendarEvent
    {
        public string Id { get; set; }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool IsAllDay { get; set; }

        /// <summary>
        /// An event counts as all-day only when its start has no DateTime. The end is checked on
        /// its own. Whichever side lacks a DateTime falls back to its Date string, parsed as
        /// yyyy-MM-dd with invariant culture, which gives midnight of that day.
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            var calendarEvent = new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
                IsAllDay = googleEvent.Start.DateTime == null,
                StartTime = googleEvent.Start.DateTime != null
                    ? (DateTime) googleEvent.Start.DateTime
                    : DateTime.ParseExact(googleEvent.Start.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture),
                EndTime = googleEvent.End.DateTime != null
                    ? (DateTime) googleEvent.End.DateTime
                    : DateTime.ParseExact(googleEvent.End.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture)
            };

            return calendarEvent;
        }
    }
}
