/*
 * Turns calendar events from GoogleCalendarService into plugin groups and activities. Each
 * calendar becomes a group; its all-day events and its timed events that overlap the range become
 * activities in that group. Timed activities are clipped to the requested range.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService _googleCalendarService;
    private readonly GlobalAppSettings _globalAppSettings;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        _googleCalendarService = googleCalendarService;
        _globalAppSettings = globalAppSettings;
    }

    public Activity[] GetEvents(
        string timelineKey,
        Func<Group> createGroup, 
        Func<Activity> createActivity, 
        string[] calendarIds,
        DateTime from,
        DateTime to)
    {
        // Blocks until the service result is available. The trailing ToArray forces the whole
        // projection, so every factory call happens inside this method.
        return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
            .SelectMany(calendarGroup =>
            {
                // A group only reaches the output through its activities, so a calendar with no
                // kept events adds nothing.
                var group = createGroup();
                group.SourceId = calendarGroup.Id;
                group.DisplayName = calendarGroup.Title;
                group.DisplayKey = group.DisplayName;
                group.Color = calendarGroup.Color;
                
                
                // The day start shift is read from a fresh settings snapshot once per calendar and
                // used to shift both range bounds in the filter.
                var dayStartShiftTimeSpan = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();
                return calendarGroup.CalendarEvents.Where(_ =>
                    {
                        // All-day events are kept whatever the range, so the range check applies
                        // only to timed events.
                        if (_.IsAllDay)
                            return true;
                        // A timed event is kept when it overlaps the shifted range; one that
                        // starts after its end or ends before its start is dropped.
                        if (_.StartTime.FromUnshiftedDateTime() > to.AsStartDate(dayStartShiftTimeSpan))
                            return false;
                        if (_.EndTime.FromUnshiftedDateTime() < from.AsStartDate(dayStartShiftTimeSpan))
                            return false;
                        return true;
                    })
                    .Select(calendarEvent =>
                    {
                        var activity = createActivity();
                        activity.Group = group;
                        activity.SourceId = calendarEvent.Id;
                        // For example, a Summary of "Standup" with Location "Room 2" gives
                        // "Standup (Room 2)"; an empty or null location adds nothing.
                        activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : " (" + calendarEvent.Location + ")");
                        activity.AdditionalData = calendarEvent.Description;
                        // All-day activities get no start or end time and are not marked active.
                        if (!calendarEvent.IsAllDay)
                        {
                            // Clipping uses the unshifted from and to: an event from 8:00 to 10:00
                            // with from at 9:00 becomes 9:00 to 10:00.
                            activity.StartTime = from > calendarEvent.StartTime ? from : calendarEvent.StartTime;
                            activity.EndTime = to < calendarEvent.EndTime ? to : calendarEvent.EndTime;
                            activity.IsActive = true;
                        }

                        return activity;
                    });
            }).ToArray();
    }
}
