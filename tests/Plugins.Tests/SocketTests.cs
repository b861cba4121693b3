using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using static Plugins.Tests.TestHost;

namespace Plugins.Tests;

public class SocketTests
{
    /// <summary>Sends the message as a browser extension would and finds the document while the session is open.</summary>
    private static async Task<DocumentInfo> SendAndFindAsync(object browserMessage, ApplicationInfo application)
    {
        using var client = new ClientWebSocket();
        _ = Instance;
        await client.ConnectAsync(new Uri($"ws://127.0.0.1:{SocketPort}/"), default);
        await Task.Delay(300); // WebSocketSharp drops a message that arrives while it still opens the session
        await client.SendAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(browserMessage)), WebSocketMessageType.Text, true, default);
        DocumentInfo document = null;
        for (var tries = 0; tries < 50 && document == null; tries++, await Task.Delay(100))
            document = Instance.GetDocument(application);
        await client.CloseAsync(WebSocketCloseStatus.NormalClosure, null, default);
        return document;
    }

    private static ApplicationStatus Status(string process, int processId) =>
        Instance.GetStatus(new ActiveProcess { ProcessName = process, ProcessId = processId });

    [Fact]
    public async Task PageIsFoundByProcessIdWithItsHostAsGroupAndPrivateStatus()
    {
        var document = await SendAndFindAsync(
            new { ProcessName = "chrome", ProcessId = 4242, Title = "News", Url = "https://example.org/a?b=1", DocumentType = "url", Document = "https://example.org/a?b=1", IsPrivate = true },
            App("chrome", 4242, "News"));

        Assert.Equal(("example.org", "https://example.org/a?b=1", "url", "News"), (document.DocumentGroupName, document.DocumentName, document.DocumentType, document.Title));
        Assert.Equal(ApplicationStatus.Private, Status("chrome", 4242));
    }

    [Fact]
    public async Task MessageWithoutProcessIdIsFoundByProcessNameAndAFileIsGroupedByItsName()
    {
        var document = await SendAndFindAsync(
            new { ProcessName = "Firefox", Title = "Report", DocumentType = "file", Document = "/home/user/report.pdf" },
            App("firefox", 99));

        Assert.Equal(("report.pdf", "/home/user/report.pdf", "file"), (document.DocumentGroupName, document.DocumentName, document.DocumentType));
        Assert.Equal(ApplicationStatus.Normal, Status("firefox", 99));
    }

    [Fact]
    public async Task MessageWithoutDocumentTypeIsReportedAsMediaFromItsUrl()
    {
        var document = await SendAndFindAsync(new { ProcessName = "vlc", ProcessId = 77, Url = "https://video.example/v/1" }, App("vlc", 77));

        Assert.Equal(("https://video.example/v/1", "https://video.example/v/1", "media"), (document.DocumentGroupName, document.DocumentName, document.DocumentType));
    }

    [Fact]
    public void UnknownProcessHasNoDocumentAndNormalStatus()
    {
        Assert.Null(Instance.GetDocument(App("opera", 31337)));
        Assert.Equal(ApplicationStatus.Normal, Status("opera", 31337));
    }
}
