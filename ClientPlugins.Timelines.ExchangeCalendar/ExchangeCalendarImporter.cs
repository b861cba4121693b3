/*
 * Turns calendar events for a time window into ManicTime activities for an Exchange calendar
 * timeline. GetEvents chooses the source. If the timeline's Properties hold both "username" and
 * "password", it reads through the legacy Exchange service. Otherwise, if an access token is set,
 * it uses the Office 365 service. If neither is available it throws. Each ToActivities overload
 * then maps one source's item type the same way: every activity from a call shares one group,
 * timed events are clipped to the window, and the one matching all-day event is stretched across
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Exchange365WS;

using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public static class ExchangeCalendarImporter
	{
		public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup,
			Func<Activity> getNewActivity, DateTime from, DateTime to,
			Office365CalendarService office365CalenderService, Func<string, string> decryptPassword,
			TimeSpan dayStartShift)
		{
			// Stored credentials take precedence over an access token, and both keys must be
			// present; a username without a password falls through to the token check.
			if (timeline.Properties.TryGetValue("username", out var username))
			{
				if (timeline.Properties.TryGetValue("password", out var password))
				{
					// The password is kept in encrypted form in Properties, so it goes through the
					// caller's decryptPassword before it reaches the service.
					var calendarItems = LegacyApi.ExchangeCalendarService.GetCalendarItems((string)username,
						decryptPassword((string)password), from, to);

					return ToActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
				}
			}

			if (timeline.AccessToken != null)
			{
				// Result blocks until the Office 365 request finishes; a failed task surfaces here
				// as an AggregateException.
				var office365CalendarItems = office365CalenderService
					.GetCalendarItems(from, to, timeline).Result;

				return ToActivities(getNewActivity, getNewGroup, office365CalendarItems, from, to, dayStartShift);
			}

			// Reached only when the timeline has neither a username/password pair nor an access
			// token.
			throw new Exception(
				"[trans:ManicTime.Plugin.ExchangeCalendar.ErrorGetEvents]Unable to read calendar events from Exchange calendar");
		}

		private static Activity[] ToActivities(Func<Activity> getNewActivity, Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup,
			Office365CalendarItem[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
		{
			var activities = new List<Activity>();

			// One group is created per call and shared by every activity built from it, so all
			// events in the window show under a single colored entry.
			var group = getNewGroup();
			group.DisplayName = @"[trans:ManicTime.Plugin.ExchangeCalendar.Name]Exchange365";
			group.SourceId = @"[trans:ManicTime.Plugin.ExchangeCalendar.Name]Exchange365";
			group.Color = ColorHelper.RgbValuesToColor(56, 165, 219);
			group.DisplayKey = group.DisplayName;

			for (var i = 0; i < calendarItems.Length; i++)
			{
				var item = calendarItems[i];
				// All-day items are kept only if their start equals `from` shifted by
				// dayStartShift, so only the all-day event of the day being loaded survives and
				// others in the range are dropped.
				if (item.isAllDay && from.GetShiftedTime(dayStartShift) != item.start.dateTime)
				{
					continue;
				}

				var activity = getNewActivity();
				activity.SourceId = item.id;
				// For example, subject "Standup", location "Room 1" and categories Work and Team
				// give "Standup [Room 1] {Work, Team}"; an empty location or no categories leaves
				// that part out.
				activity.DisplayName = item.subject
				                       + (!string.IsNullOrEmpty(item.location.displayName)
					                       ? " [" + item.location.displayName + "]"
					                       : "")
				                       + ((item.categories != null && item.categories.Count > 0)
					                       ? " {" + string.Join(", ", item.categories) + "}"
					                       : "");
				// AdditionalData keeps the bare subject, without the location and category
				// decorations.
				activity.AdditionalData = item.subject;
				activity.Group = group;

				if (item.isAllDay)
				{
					// A kept all-day event covers the whole requested window and is flagged
					// inactive.
					activity.StartTime = from;
					activity.EndTime = to;
					activity.IsActive = false;
					activities.Add(activity);
					continue;
				}

				// Times are converted to local and clamped to the window: with from 09:00, to
				// 17:00 and an event from 08:30 to 09:30, the activity runs 09:00–09:30.
				activity.StartTime = from > item.start.dateTime.ToLocalTime() ? from : item.start.dateTime.ToLocalTime();
				activity.EndTime = to < item.end.dateTime.ToLocalTime() ? to : item.end.dateTime.ToLocalTime();
				activities.Add(activity);
			}

			return activities.ToArray();
		}

		/// <summary>
		/// Handles legacy Exchange items with the same rules, except the all-day start is converted
		/// to local time before comparing and the id comes from ItemId.Id.
		/// </summary>
		private static Activity[] ToActivities(Func<Activity> getNewActivity, Func<Finkit.ManicTime.Plugins.Groups.Group> getNewGroup,
			CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
		{
			var activities = new List<Activity>();

			var group = getNewGroup();
			group.DisplayName = @"[trans:ManicTime.Plugin.ExchangeCalendar.Name]Exchange365";
			group.SourceId = @"[trans:ManicTime.Plugin.ExchangeCalendar.Name]Exchange365";
			group.Color = ColorHelper.RgbValuesToColor(56, 165, 219);
			group.DisplayKey = group.DisplayName;


			for (var i = 0; i < calendarItems.Length; i++)
			{
				var item = calendarItems[i];
				if (item.IsAllDayEvent && from.GetShiftedTime(dayStartShift) != item.Start.ToLocalTime())
				{
					continue;
				}

				var activity = getNewActivity();
				activity.SourceId = item.ItemId.Id;
				activity.DisplayName = item.Subject
				                       + (!string.IsNullOrEmpty(item.Location) ? " [" + item.Location + "]" : "")
				                       + ((item.Categories != null && item.Categories.Length > 0)
					                       ? " {" + string.Join(", ", item.Categories) + "}"
					                       : "");
				activity.Group = group;
				activity.AdditionalData = item.Subject;

				if (item.IsAllDayEvent)
				{
					activity.StartTime = from;
					activity.EndTime = to;
					activity.IsActive = false;
					activities.Add(activity);
					continue;
				}

				activity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
				activity.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
				activities.Add(activity);
			}

			return activities.ToArray();
		}
	}
}
