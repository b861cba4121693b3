using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Reads calendars from the running Microsoft Outlook over COM.
    /// </summary>
    public static class OutlookCalendarImporter
    {
        private const int OlAppointmentItem = 1;

        /// <summary>
        /// One group per calendar and one activity per appointment (recurrences included) that overlaps the range.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> calendars, bool useCategories, Func<Group> createGroup,
            Func<Activity> createActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            return WithSession(session =>
            {
                var activities = new List<Activity>();
                foreach (var calendar in calendars)
                {
                    var group = createGroup();
                    group.SourceId = calendar.OutlookCalendarId;
                    group.DisplayName = calendar.Name;
                    group.DisplayKey = group.DisplayName;
                    group.Color = calendar.Color;

                    object folder = null, items = null, appointments = null;
                    try
                    {
                        folder = Wrap(session).GetFolderFromID(calendar.OutlookCalendarId);
                        items = Wrap(folder).Items;
                        Wrap(items).Sort("[Start]");
                        Wrap(items).IncludeRecurrences = true;
                        appointments = Wrap(items).Restrict($"[Start] < '{FormatFilterTime(to)}' AND [End] > '{FormatFilterTime(from)}'");

                        for (object appointment = Wrap(appointments).GetFirst(); appointment != null; appointment = Wrap(appointments).GetNext())
                        {
                            try
                            {
                                var activity = ToActivity(Wrap(appointment), useCategories, createActivity, from, to, dayStartShift);
                                if (activity != null)
                                {
                                    activity.Group = group;
                                    activities.Add(activity);
                                }
                            }
                            finally
                            {
                                Release(appointment);
                            }
                        }
                    }
                    finally
                    {
                        Release(appointments);
                        Release(items);
                        Release(folder);
                    }
                }

                return activities.ToArray();
            });
        }

        /// <summary>
        /// The calendar folders of every store Outlook has open.
        /// </summary>
        public static OutlookCalendarFolder[] GetCalendarFolders()
        {
            return WithSession(session =>
            {
                var calendarFolders = new List<OutlookCalendarFolder>();
                AddCalendarFolders(Wrap(session).Folders, calendarFolders);
                return calendarFolders.ToArray();
            });
        }

        private static Activity ToActivity(dynamic appointment, bool useCategories, Func<Activity> createActivity,
            DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            DateTime start = appointment.Start;
            DateTime end = appointment.End;
            bool isAllDay = appointment.AllDayEvent;
            if (isAllDay && from.GetShiftedTime(dayStartShift) != start)
            {
                return null;
            }

            string subject = appointment.Subject;
            string location = appointment.Location;
            string categories = appointment.Categories;
            var activity = createActivity();
            activity.SourceId = appointment.EntryID;
            activity.DisplayName = subject
                                   + (!string.IsNullOrEmpty(location) ? " [" + location + "]" : "")
                                   + (useCategories && !string.IsNullOrEmpty(categories) ? " {" + categories + "}" : "");
            activity.AdditionalData = subject;

            if (isAllDay)
            {
                activity.StartTime = from;
                activity.EndTime = to;
                activity.IsActive = false;
                return activity;
            }

            activity.StartTime = from > start ? from : start;
            activity.EndTime = to < end ? to : end;
            return activity;
        }

        private static void AddCalendarFolders(object folders, List<OutlookCalendarFolder> calendarFolders)
        {
            try
            {
                int count = Wrap(folders).Count;
                for (var i = 1; i <= count; i++)
                {
                    object folder = Wrap(folders).Item(i);
                    try
                    {
                        if ((int)Wrap(folder).DefaultItemType == OlAppointmentItem)
                        {
                            calendarFolders.Add(new OutlookCalendarFolder { Name = Wrap(folder).Name, Id = Wrap(folder).EntryID });
                        }

                        AddCalendarFolders(Wrap(folder).Folders, calendarFolders);
                    }
                    finally
                    {
                        Release(folder);
                    }
                }
            }
            finally
            {
                Release(folders);
            }
        }

        /// <summary>
        /// Runs <paramref name="use"/> on the session of the running Outlook and releases both.
        /// </summary>
        private static T WithSession<T>(Func<object, T> use)
        {
            object outlook = null, session = null;
            try
            {
                outlook = MarshalEx.GetActiveObject("Outlook.Application");
                session = Wrap(outlook).Session;
                return use(session);
            }
            finally
            {
                Release(session);
                Release(outlook);
            }
        }

        private static string FormatFilterTime(DateTime time)
        {
            return time.ToString("g", CultureInfo.CurrentCulture);
        }

        private static dynamic Wrap(object comObject)
        {
            return ReflectionDynamicWrapperExtension.AsReflectionDynamic(comObject);
        }

        private static void Release(object comObject)
        {
            if (comObject != null)
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
