/*
 * Answers the tracker's request for an application's current document by looking it up through
 * DocumentSocketServer by process name and id. It holds the server instance it starts.
 */
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketDocumentRetreiver : IDocumentRetreiver
{
    private readonly DocumentSocketServer _documentSocketServer;

    public SocketDocumentRetreiver()
    {
        // The field keeps the server instance, with its timer and socket, referenced for as long
        // as the retriever lives.
        _documentSocketServer = new DocumentSocketServer();
    }

    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
    }
}
