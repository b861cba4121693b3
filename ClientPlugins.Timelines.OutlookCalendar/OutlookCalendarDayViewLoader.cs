/*
 * Loads Outlook calendar events for the day view one timeline at a time and reports each result
 * through a callback. The loading runs in the delegate given to ThreadHelper.QueueUserWorkItem
 * rather than in BeginLoad itself. For each timeline it calls OutlookCalendarImporter.GetEvents
 * over the whole requested range. It uses the entity factory to create that timeline's groups and
 * activities, along with the current day-start shift. Then it calls onLoadComplete with a
 * one-entry dictionary.
 */
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Class responsible for loading activities in DayView window.
    /// </summary>
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;

        private readonly GlobalAppSettings _globalAppSettings;

        /// <summary>
        /// Initializes a new instance of the OutlookCalendarDayViewLoader class.
        /// </summary>
        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Starts asynchronous activity load
        /// </summary>
        /// <param name="timelinesWithTimestamps">timelines queried</param>
        /// <param name="fromLocalTime">timestamp from which to load</param>
        /// <param name="toLocalTime">timestamp to which to load</param>
        /// <param name="onLoadComplete">callback method called after the load is complete</param>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    // onLoadComplete is called for each timeline, not once for the batch, and an
                    // empty dictionary means it is never called.
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            // A timeline of another type throws InvalidCastException here, which
                            // the catch below reports for that timeline only.
                            var outlookCalendarTimeline = (OutlookCalendarTimeline) timeline;
                            // The settings snapshot is taken again for each timeline, and the
                            // range is passed whole rather than split by day. If onLoadComplete
                            // itself throws here, the catch below runs and calls it again for the
                            // same timeline with a null result.
                            onLoadComplete(new Dictionary<Timeline, DayViewLoadResult>
                            {
                                {
                                    timeline, new DayViewLoadResult(
                                        OutlookCalendarImporter.GetEvents(
                                            outlookCalendarTimeline.OutlookCalendars,
                                            outlookCalendarTimeline.UseCategories,
                                            
                                                () => _timelineEntityFactory.Create<Group>(outlookCalendarTimeline),
                                                () => _timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
                                                
                                            fromLocalTime,
                                            toLocalTime,
                                            _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan()
                                        ),
                                        new Folder[0],
                                        null
                                    )
                                }
                            }, null);
                        }
                        catch (Exception ex)
                        {
                            // Logging and reporting a null result with the exception lets the loop
                            // go on to the remaining timelines.
                            ApplicationLog.WriteError(ex);
                            onLoadComplete(new Dictionary<Timeline, DayViewLoadResult>
                            {
                                {
                                    timeline, null
                                }
                            }, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when something outside the per-timeline handling fails, such as
                    // onLoadComplete throwing inside the inner catch.
                    ApplicationLog.WriteError(ex);
                    // Every timeline, including any already reported, gets a null result with this
                    // exception.
                    onLoadComplete(
                        timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult) null),
                        ex
                    );
                }
            });
        }
    }
}
