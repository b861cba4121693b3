/*
 * Handles each WebSocket session: every text message is deserialized into a BrowserMessage and
 * stored in the server's shared static caches. Messages that carry a process id are keyed by that
 * id; all others are keyed by the lowercased process name.
 */
using Finkit.ManicTime.Shared;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public class DocumentExtension : WebSocketBehavior
{
    public DocumentExtension()
    {
        IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        var browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

        if (browserMessage.ProcessId.HasValue)
        {
            DocumentSocketServer.DocumentCacheById[browserMessage.ProcessId.Value] = browserMessage;
        }
        else
        {
            // Lowercasing here matches the lowercased key that
            // DocumentSocketServer.GetDocumentMetadata looks up by.
            DocumentSocketServer.DocumentCacheByProcessName[browserMessage.ProcessName.ToLower()] = browserMessage;
        }
    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose(CloseEventArgs e)
    {
    }

    protected override void OnError(ErrorEventArgs e)
    {
    }
}
