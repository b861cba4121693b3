using Microsoft.AspNetCore.Builder;
using Services;

namespace Plugins.Tests;

/// <summary>The stand-in services, started once on loopback with calendar.json, the parts pointed at them.</summary>
public static class TestServices
{
    private static readonly Lazy<string> address = new(() =>
    {
        var app = CalendarServices.Create(Path.Combine(AppContext.BaseDirectory, "calendar.json"), "--urls", "http://127.0.0.1:0");
        app.StartAsync().Wait();
        var url = app.Urls.First();
        Environment.SetEnvironmentVariable("OFFICE365_EVENTS_URL", url + "/office365/events");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", url + "/google/calendar/v3/");
        return url;
    });

    public static string Address => address.Value;
}
