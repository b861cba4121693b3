using System.Text;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Plugins;
using static Plugins.Tests.TestHost;

namespace Plugins.Tests;

public class ExchangeCalendarTests
{
    private static readonly DateTime March2 = new(2026, 3, 2), March3 = new(2026, 3, 3), March4 = new(2026, 3, 4);

    /// <summary>The timeline as a finished sign-in leaves it, opened in its wizard so that the part holds its token.</summary>
    private static readonly Lazy<ExchangeCalendarTimeline> SignedIn = new(() =>
    {
        _ = TestServices.Address;
        var timeline = (ExchangeCalendarTimeline)Instance.ReadTimeline(TimelineJson(withToken: true));
        var wizard = Instance.EditTimeline(timeline);
        var isAuthSuccess = wizard.GetType().GetProperty("IsAuthSuccess");
        for (var tries = 0; tries < 100 && !(bool)isAuthSuccess.GetValue(wizard); tries++)
            Thread.Sleep(100);
        Assert.True((bool)isAuthSuccess.GetValue(wizard));
        return timeline;
    });

    private static string TimelineJson(bool withToken) =>
        "{\"type\":\"ManicTime/ExchangeCalendar\",\"key\":\"work\",\"displayName\":\"Work\",\"properties\":{" +
        (withToken ? $"\"AccessToken\":\"token-1\",\"ValidUntilUtc\":\"2030-01-01T00:00:00+00:00\",\"SerializedTokenCacheFormat\":\"MsalV3\",\"SerializedTokenCache\":[{string.Join(",", MsalTokenCache())}]" : "") +
        "}}";

    /// <summary>An MSAL v3 token cache holding the access token for the client id the part signs in with.</summary>
    private static byte[] MsalTokenCache()
    {
        const string client = Office365ClientId, env = "login.microsoftonline.com";
        const string tenant = "00000000-0000-0000-0000-0000000000aa", home = "00000000-0000-0000-0000-000000000001." + tenant;
        var expires = new DateTimeOffset(2030, 1, 1, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds();
        return Encoding.UTF8.GetBytes("""
            {"Account":{"@home-@env-@tenant":{"home_account_id":"@home","environment":"@env","realm":"@tenant","local_account_id":"1","username":"user@example.org","authority_type":"MSSTS"}},
             "AccessToken":{"@home-@env-accesstoken-@client-@tenant-calendars.read":{"home_account_id":"@home","environment":"@env","client_id":"@client","secret":"token-1","credential_type":"AccessToken","realm":"@tenant","target":"Calendars.Read","cached_at":"1","expires_on":"@expires","extended_expires_on":"@expires"}},
             "RefreshToken":{"@home-@env-refreshtoken-@client--":{"home_account_id":"@home","environment":"@env","client_id":"@client","secret":"refresh-1","credential_type":"RefreshToken"}},
             "IdToken":{},"AppMetadata":{"appmetadata-@env-@client":{"environment":"@env","client_id":"@client"}}}
            """.Replace("@home", home).Replace("@env", env).Replace("@tenant", tenant).Replace("@client", client).Replace("@expires", expires.ToString()));
    }

    private static Activity[] Import(ExchangeCalendarTimeline timeline, DateTime from, DateTime to) =>
        ExchangeCalendarImporter.GetEvents(timeline, () => new Group(), () => new Activity(), from, to,
            Instance.Services.GetInstance<Office365CalendarService>(), password => Encoding.UTF8.GetString(Convert.FromBase64String(password)), TimeSpan.Zero);

    /// <summary>A timeline for Exchange Web Services: the user name and the password as the host stores it (here Base64).</summary>
    private static ExchangeCalendarTimeline ExchangeWebServicesTimeline(string password)
    {
        _ = TestServices.Address;
        var storedPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
        return (ExchangeCalendarTimeline)Instance.ReadTimeline(
            $"{{\"type\":\"ManicTime/ExchangeCalendar\",\"key\":\"ews\",\"properties\":{{\"username\":\"alice\",\"password\":\"{storedPassword}\"}}}}");
    }

    [Fact]
    public void DayViewGivesTheDaysEventsWithTheirAttributes()
    {
        var activities = Instance.LoadDayView(SignedIn.Value, March2, March3);

        Assert.Equal(new[] { "Lunch", "Standup" }, activities.Select(a => a.Group.Id));
        var standup = activities[1].Attributes;
        Assert.Equal(("Standup", "Room 1", "Ann, Bob", "Board Room"), (standup["Subject"], standup["Location"], standup["Participants"], standup["Resources"]));
        Assert.Equal("Food, Team", activities[0].Attributes["Categories"]);
        Assert.Equal((March2.AddHours(9), March2.AddHours(9.5)), (activities[1].StartTime, activities[1].EndTime));
    }

    [Fact]
    public void SearchGivesTheRangesEventsLatestEndFirst()
    {
        Assert.Equal(new[] { "Holiday", "Review", "Lunch", "Standup" }, Instance.Search(SignedIn.Value, March2, March3).Select(a => a.Group.Id));
        Assert.Equal(new[] { "Holiday", "Review" }, Instance.Search(SignedIn.Value, March3, March3).Select(a => a.Group.Id));
    }

    [Fact]
    public void ImporterKeepsAllDayEventsOnTheirOwnDayAndClipsTimesToTheRange()
    {
        var acrossDays = Import(SignedIn.Value, March2.AddHours(12.5), March3.AddHours(14.5));
        var ownDay = Import(SignedIn.Value, March3, March4);

        Assert.Equal(new[] { ("Lunch {Food, Team}", March2.AddHours(12.5), March2.AddHours(13)), ("Review [Lab] {Blue}", March3.AddHours(14), March3.AddHours(14.5)) },
            acrossDays.Select(a => (a.DisplayName, a.StartTime, a.EndTime)));
        var holiday = ownDay.Single(a => a.DisplayName == "Holiday");
        Assert.Equal((March3, March4, false), (holiday.StartTime, holiday.EndTime, holiday.IsActive));
    }

    [Fact]
    public void ImporterThrowsWithoutTokenOrUserNameAndPassword()
    {
        var timeline = (ExchangeCalendarTimeline)Instance.ReadTimeline(TimelineJson(withToken: false));

        Assert.Contains("Unable to read calendar events", Assert.Throws<Exception>(() => Import(timeline, March2, March3)).Message);
    }

    [Fact]
    public void NoAccessTokenGivesNoEvents()
    {
        _ = TestServices.Address;
        var host = new PluginHost();
        host.Load(typeof(ExchangeCalendarLoaderPlugin).Assembly, Directory.CreateTempSubdirectory().FullName);

        Assert.Empty(host.Search(host.ReadTimeline(TimelineJson(withToken: true)), March2, March3));
    }

    [Fact]
    public void ImporterReadsTheDaysItemsFromExchangeWebServicesWithUserNameAndPassword()
    {
        var activities = Import(ExchangeWebServicesTimeline("s3cret"), March2, March3);

        Assert.Equal(new[] { ("Budget [Room 3] {Finance}", March2.AddHours(8), March2.AddHours(9), true), ("Conference", March2, March3, false) },
            activities.Select(a => (a.DisplayName, a.StartTime, a.EndTime, a.IsActive)));
    }

    [Fact]
    public void WrongPasswordGivesTheServicesRefusal()
    {
        var refusal = Assert.ThrowsAny<Exception>(() => Import(ExchangeWebServicesTimeline("wrong"), March2, March3));

        Assert.Contains("unauthorized", refusal.Message, StringComparison.OrdinalIgnoreCase);
    }
}
