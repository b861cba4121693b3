using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using static Plugins.Tests.TestHost;

namespace Plugins.Tests;

public class GoogleCalendarTests
{
    private static readonly DateTime March2 = new(2026, 3, 2), March3 = new(2026, 3, 3), March4 = new(2026, 3, 4);

    /// <summary>A timeline showing the given calendar, with the token a finished sign-in leaves in the part's data store.</summary>
    private static Timeline TimelineShowing(string calendarId)
    {
        _ = TestServices.Address;
        var contentDir = Instance.Services.GetAll<PluginContext>().Single(c => c.Spec == "ClientPlugins.Timelines.GoogleCalendar").ContentDir;
        var issued = DateTime.UtcNow.ToString("o");
        File.WriteAllText(Path.Combine(contentDir, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-google-test"),
            $$"""{"access_token":"google-token-1","token_type":"Bearer","expires_in":315360000,"refresh_token":"refresh-1","Issued":"{{issued}}","IssuedUtc":"{{issued}}"}""");
        return Instance.ReadTimeline($$$"""{"type":"ManicTime/GoogleCalendar","key":"google-test","properties":{"CalendarsToShow":["{{{calendarId}}}"]}}""");
    }

    [Fact]
    public void DayViewGivesTheDaysEventsInAGroupWithTheCalendarsTitleAndColour()
    {
        var activity = Assert.Single(Instance.LoadDayView(TimelineShowing("work@example.org"), March2, March3));

        Assert.Equal(("Planning (Room 2)", "Quarter plan", March2.AddHours(10), March2.AddHours(11)),
            (activity.DisplayName, activity.AdditionalData, activity.StartTime, activity.EndTime));
        Assert.Equal(("Work", 0xAC725E), (activity.Group.DisplayName, activity.Group.Color));
    }

    [Fact]
    public void SearchGoesDayByDayLatestEndFirst()
    {
        var activities = Instance.Search(TimelineShowing("work@example.org"), March2, March4);

        Assert.Equal(new[] { ("Release", March4, March4.AddHours(2)), ("Release", March3.AddHours(22), March4), ("Offsite", default, default), ("Planning (Room 2)", March2.AddHours(10), March2.AddHours(11)) },
            activities.Select(a => (a.DisplayName, a.StartTime, a.EndTime)));
    }

    [Fact]
    public void CalendarTheTimelineDoesNotShowStaysOut()
    {
        var activity = Assert.Single(Instance.Search(TimelineShowing("home@example.org"), March2, March4));

        Assert.Equal(("Dentist", "Home", 0x7BD148), (activity.DisplayName, activity.Group.DisplayName, activity.Group.Color));
    }

    [Fact]
    public void EditingWhileOfflineShowsTheErrorInTheWizard()
    {
        var timeline = TimelineShowing("work@example.org");
        var online = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", "http://127.0.0.1:1/google/calendar/v3/");
        try
        {
            var wizard = Instance.EditTimeline(timeline);

            Assert.IsType<HttpRequestException>(wizard.GetType().GetProperty("Error").GetValue(wizard));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", online);
        }
    }
}
