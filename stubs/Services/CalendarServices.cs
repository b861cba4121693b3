// Stand-in for the remote calendar services the parts call: the Office 365 calendar events endpoint and the
// Google Calendar API (colours, calendar list, events).
// It serves the events of the JSON file the caller gives it, filtered by each request's own range.
using System.Text.Json.Nodes;

namespace Services;

public static class CalendarServices
{
    /// <summary>dotnet run --project stubs/Services -- EVENTS.json --urls http://127.0.0.1:5005</summary>
    public static void Main(string[] args) => Create(args[0], args[1..]).Run();

    public static WebApplication Create(string eventsFile, params string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        JsonNode Calendar() => JsonNode.Parse(File.ReadAllText(eventsFile));

        // Office 365: ?StartTime=yyyy-MM-dd HH:mm&EndTime=yyyy-MM-dd HH:mm with a bearer token.
        app.MapGet("/office365/events", (HttpRequest request) =>
        {
            if (!request.Headers.Authorization.ToString().StartsWith("Bearer "))
                return Results.Unauthorized();
            var from = DateTime.Parse(request.Query["StartTime"]);
            var to = DateTime.Parse(request.Query["EndTime"]);
            var events = Calendar()["office365"].AsArray()
                .Where(e => Overlaps((DateTime)e["start"]["dateTime"], (DateTime)e["end"]["dateTime"], from, to))
                .Select(e => e.DeepClone());
            return Results.Json(new JsonObject { ["value"] = new JsonArray(events.ToArray()) });
        });

        // Google Calendar API under /google/calendar/v3/, with a bearer token.
        var google = app.MapGroup("/google/calendar/v3").AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers.Authorization.ToString().StartsWith("Bearer ") ? await next(context) : Results.Unauthorized());
        google.MapGet("/colors", () => Results.Json(new JsonObject { ["calendar"] = Calendar()["google"]["colors"].DeepClone() }));
        google.MapGet("/users/me/calendarList", () => Results.Json(new JsonObject { ["items"] = Calendar()["google"]["calendars"].DeepClone() }));
        google.MapGet("/calendars/{calendarId}/events", (string calendarId, DateTime timeMin, DateTime timeMax) =>
        {
            var events = (Calendar()["google"]["events"][calendarId]?.AsArray() ?? new JsonArray())
                .Where(e => Overlaps(GoogleTime(e["start"]), GoogleTime(e["end"]), timeMin, timeMax))
                .Select(e => e.DeepClone());
            return Results.Json(new JsonObject { ["items"] = new JsonArray(events.ToArray()) });
        });

        return app;
    }

    /// <summary>An event's start or end: a dateTime, or the date of an all-day event.</summary>
    private static DateTime GoogleTime(JsonNode time) => (DateTime)(time["dateTime"] ?? time["date"]);

    private static bool Overlaps(DateTime start, DateTime end, DateTime from, DateTime to) => start < to && end > from;
}
