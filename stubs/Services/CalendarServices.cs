// Stand-in for the remote calendar services the parts call: the Office 365 calendar events endpoint, the
// Google Calendar API (colours, calendar list, events) and Exchange Web Services FindItem (calendar view).
// It serves the events of the JSON file the caller gives it, filtered by each request's own range.
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Services;

public static class CalendarServices
{
    /// <summary>dotnet run --project stubs/Services -- EVENTS.json --urls http://127.0.0.1:5005</summary>
    public static void Main(string[] args) => Create(args[0], args[1..]).Run();

    public static WebApplication Create(string eventsFile, params string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseKestrelHttpsConfiguration();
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

        // Exchange Web Services FindItem over a calendar view, SOAP 1.1, with basic authentication.
        app.MapPost("/EWS/Exchange.asmx", async (HttpRequest request) =>
        {
            var exchange = Calendar()["exchange"];
            var credentials = Encoding.UTF8.GetBytes($"{exchange["user"]}:{exchange["password"]}");
            if (request.Headers.Authorization.ToString() != "Basic " + Convert.ToBase64String(credentials))
            {
                request.HttpContext.Response.Headers.WWWAuthenticate = "Basic realm=\"Exchange\"";
                return Results.Unauthorized();
            }
            var view = (await XDocument.LoadAsync(request.Body, LoadOptions.None, default)).Descendants().First(e => e.Name.LocalName == "CalendarView");
            var (from, to) = ((DateTime)view.Attribute("StartDate"), (DateTime)view.Attribute("EndDate"));
            var items = exchange["items"].AsArray().Where(i => Overlaps((DateTime)i["Start"], (DateTime)i["End"], from, to));
            return Results.Text(FindItemResponse(items).ToString(), "text/xml; charset=utf-8");
        });

        return app;
    }

    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    private static readonly XNamespace Types = "http://schemas.microsoft.com/exchange/services/2006/types";

    private static XDocument FindItemResponse(IEnumerable<JsonNode> items) =>
        new(new XElement(Soap + "Envelope", new XElement(Soap + "Body",
            new XElement(Messages + "FindItemResponse", new XAttribute(XNamespace.Xmlns + "m", Messages), new XAttribute(XNamespace.Xmlns + "t", Types),
                new XElement(Messages + "ResponseMessages",
                    new XElement(Messages + "FindItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                        new XElement(Messages + "ResponseCode", "NoError"),
                        new XElement(Messages + "RootFolder",
                            new XElement(Types + "Items", items.Select(item =>
                                new XElement(Types + "CalendarItem",
                                    new XElement(Types + "ItemId", new XAttribute("Id", (string)item["Id"])),
                                    new XElement(Types + "Subject", (string)item["Subject"]),
                                    new XElement(Types + "Categories", item["Categories"]?.AsArray().Select(c => new XElement(Types + "String", (string)c))),
                                    new XElement(Types + "Start", (string)item["Start"]),
                                    new XElement(Types + "End", (string)item["End"]),
                                    new XElement(Types + "IsAllDayEvent", (bool)item["IsAllDayEvent"] ? "true" : "false"),
                                    new XElement(Types + "Location", (string)item["Location"])))))))))));

    /// <summary>An event's start or end: a dateTime, or the date of an all-day event.</summary>
    private static DateTime GoogleTime(JsonNode time) => (DateTime)(time["dateTime"] ?? time["date"]);

    private static bool Overlaps(DateTime start, DateTime end, DateTime from, DateTime to) => start < to && end > from;
}
