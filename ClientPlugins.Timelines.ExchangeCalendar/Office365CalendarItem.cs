using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    /// <summary>A calendar event as the Office 365 events address returns it.</summary>
    public class Office365CalendarItem
    {
        public string id { get; set; }
        public string subject { get; set; }
        public Office365Location location { get; set; }
        public List<string> categories { get; set; }
        public bool isAllDay { get; set; }
        public Office365DateTime start { get; set; }
        public Office365DateTime end { get; set; }
        public List<Office365Attendee> attendees { get; set; }
        public DateTime lastModifiedDateTime { get; set; }
    }

    public class Office365Location
    {
        public string displayName { get; set; }
    }

    public class Office365DateTime
    {
        public DateTime dateTime { get; set; }
    }

    public class Office365Attendee
    {
        /// <summary>required, optional or resource.</summary>
        public string type { get; set; }
        public Office365EmailAddress emailAddress { get; set; }
    }

    public class Office365EmailAddress
    {
        public string name { get; set; }
        public string address { get; set; }
    }

    /// <summary>An event as the day view and search read it.</summary>
    public class Office365Appointment
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public Office365AppointmentOptional Optional { get; set; }
    }

    /// <summary>The parts of an event that not every event has.</summary>
    public class Office365AppointmentOptional
    {
        public List<string> Categories { get; set; }
        public List<Office365Attendee> Attendees { get; set; }
    }

    public static class Office365Settings
    {
        /// <summary>The host's Office 365 sign-in client (application id): setting OFFICE365_CLIENT_ID.</summary>
        public static string ClientId => Environment.GetEnvironmentVariable("OFFICE365_CLIENT_ID") ?? "";

        /// <summary>The calendar events address: setting OFFICE365_EVENTS_URL, default the Outlook REST calendar view.</summary>
        public static string Office365Events =>
            Environment.GetEnvironmentVariable("OFFICE365_EVENTS_URL") ?? "https://outlook.office.com/api/v2.0/me/calendarview";

        /// <summary>The Exchange Web Services address: setting EXCHANGE_WEB_SERVICES_URL, default Office 365's.</summary>
        public static string ExchangeWebServices =>
            Environment.GetEnvironmentVariable("EXCHANGE_WEB_SERVICES_URL") ?? "https://outlook.office365.com/EWS/Exchange.asmx";
    }
}
