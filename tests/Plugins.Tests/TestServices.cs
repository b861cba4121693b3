using Microsoft.AspNetCore.Builder;
using Services;

namespace Plugins.Tests;

/// <summary>The stand-in services, started once on loopback with calendar.json, the parts pointed at them.</summary>
public static class TestServices
{
    private static readonly Lazy<string> address = new(() =>
    {
        // HTTPS with the test certificate, which the environment trusts (SSL_CERT_FILE, see .ci/run).
        var app = CalendarServices.Create(Path.Combine(AppContext.BaseDirectory, "calendar.json"), "--urls", "http://127.0.0.1:0;https://127.0.0.1:0",
            "--Kestrel:Certificates:Default:Path=" + Path.Combine(AppContext.BaseDirectory, "ews-test-cert.pem"),
            "--Kestrel:Certificates:Default:KeyPath=" + Path.Combine(AppContext.BaseDirectory, "ews-test-key.pem"));
        app.StartAsync().Wait();
        var url = app.Urls.First(u => u.StartsWith("http:"));
        Environment.SetEnvironmentVariable("EXCHANGE_WEB_SERVICES_URL", app.Urls.First(u => u.StartsWith("https:")) + "/EWS/Exchange.asmx");
        Environment.SetEnvironmentVariable("OFFICE365_EVENTS_URL", url + "/office365/events");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", url + "/google/calendar/v3/");
        return url;
    });

    public static string Address => address.Value;
}
