/*
 * Extends the host timeline with two settings, the chosen calendars and a category flag. Both are
 * kept in the inherited Properties dictionary, keyed by property name. When a value is missing,
 * the getter stores a default first, so later reads return that same stored value.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public List<OutlookCalendar> OutlookCalendars
        {
            get { return GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new List<OutlookCalendar>()); }
            set { Properties[nameof(OutlookCalendars)] = value; }
        }

        public bool UseCategories
        {
            // A missing flag is saved as false before it is returned.
            get { return GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = false); }
            set { Properties[nameof(UseCategories)] = value; }
        }

        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
