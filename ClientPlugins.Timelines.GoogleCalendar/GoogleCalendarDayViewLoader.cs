/*
 * Loads day-view data for Google Calendar timelines on a queued work item, asking
 * GoogleCalendarImporter for each timeline's activities in the requested range. Results go to
 * onLoadComplete one timeline at a time, each as a single-entry dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;

    public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _googleCalendarImporter = googleCalendarImporter;

    }
    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception?> onLoadComplete)
    {
        // BeginLoad returns at once; every onLoadComplete call comes from inside this queued work
        // item.
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                // Note: This simple version does not use the timestamps!
                foreach (var timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        // The cast supplies the key and calendar list, and the factories are bound
                        // to this timeline so created groups and activities belong to it; no
                        // folders are returned.
                        var dayViewLoadResult = new DayViewLoadResult(
                            _googleCalendarImporter
                                .GetEvents(
                                    ((GoogleCalendarTimeline)timeline).TimelineKey,
                                    () => _timelineEntityFactory.Create<Group>(timeline),
                                    () => _timelineEntityFactory.Create<Activity>(timeline), 
                                    ((GoogleCalendarTimeline)timeline).CalendarsToShow,
                                    fromLocalTime,
                                    toLocalTime),
                            new Folder[0],
                            null);
                        onLoadComplete(new[] {timeline}.ToDictionary(_ => _, _ => dayViewLoadResult), null);
                    }
                    catch (Exception exception)
                    {
                        // A failure here, including an invalid cast, yields a null result for this
                        // timeline only, and the loop goes on to the next.
                        onLoadComplete(new[] {timeline}.ToDictionary(_ => _, _ => (DayViewLoadResult) null), exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // Only errors outside the per-timeline handling land here, reporting null for
                // every timeline, including any already delivered.
                onLoadComplete(
                    timelinesWithTimestamps.Keys.ToDictionary(_ => _, _ => (DayViewLoadResult) null), exception);
            }
        });
    }
}
