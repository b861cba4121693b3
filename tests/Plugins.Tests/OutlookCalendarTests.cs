using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Timelines;
using static Plugins.Tests.TestHost;

namespace Plugins.Tests;

public class OutlookCalendarTests
{
    [Fact]
    public void DayViewLoaderHandsTheErrorToItsCallbackForEachTimeline()
    {
        var timelines = new[] { "first", "second" }
            .Select(key => Instance.ReadTimeline($"{{\"type\":\"ManicTime/OutlookCalendar\",\"key\":\"{key}\"}}"))
            .ToArray();
        var reports = new BlockingCollection<(Dictionary<Timeline, DayViewLoadResult> Results, Exception Error)>();

        Instance.Timelines.DayViewLoaders["ManicTime/OutlookCalendar"].BeginLoad(
            timelines.ToDictionary(t => t, t => (object)null), new DateTime(2026, 3, 2), new DateTime(2026, 3, 3), (results, error) => reports.Add((results, error)));

        foreach (var timeline in timelines)
        {
            Assert.True(reports.TryTake(out var report, TimeSpan.FromSeconds(10)));
            Assert.Null(Assert.Single(report.Results, r => r.Key == timeline).Value);
            Assert.IsType<COMException>(report.Error);
        }
    }
}
