/*
 * Runs a loopback WebSocket server that browsers report their current page to, and answers the
 * tracker's questions about a process from that data. DocumentExtension sessions write incoming
 * messages into two static caches: one keyed by process id and one by lowercased process name.
 * Entries live 15 minutes, and a timer calls ClearExpiredDocuments every two seconds. GetDocument
 * and IsPrivate both go through GetDocumentMetadata. GetDocument then turns a message into a
 * DocumentInfo, filling in a missing name or group from the document type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Timers;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>
    /// Maps some lowercased process names to the name-cache key that messages for them are stored
    /// under; the mapped value is lowercased before lookup.
    /// </summary>
    public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string>
    {
        {"you to", "(You.com)"},
        {"poe", "(You.com)"},
        {"you", "(You.com)"},
        {"you it", "(You.com)"},
    };

    private int _lruCacheValueExpirationTime;
    private WebSocketServer _webSocketServer;

    public DocumentSocketServer()
    {
        int? documentLruCacheSize = null;
        _lruCacheValueExpirationTime = 2;
        TimeSpan? lruCacheValueTimeToLive = TimeSpan.FromMinutes(15);
        
        var timer = new Timer
        {
            AutoReset = true,
            Interval = 2000
        };
        
        timer.Elapsed += ClearExpiredDocuments;
        timer.Start();
        
        // The caches are static, so the sessions created by WebSocketSharp and the static lookup
        // methods share them with this instance.
        DocumentCacheById = new LruCache<int?, BrowserMessage>(
            size: documentLruCacheSize,
            timeToLive: lruCacheValueTimeToLive);

        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(
            size: documentLruCacheSize,
            timeToLive: lruCacheValueTimeToLive);

        // Runs once now that both caches exist, rather than waiting two seconds for the first
        // timer tick.
        ClearExpiredDocuments();

        // Binding to loopback accepts only local connections; the false argument means no TLS.
        _webSocketServer = new WebSocketServer(IPAddress.Loopback, Port, false);
        _webSocketServer.AddWebSocketService<DocumentExtension>("/");
        _webSocketServer.Start();
    }

    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    private void ClearExpiredDocuments(object sender, ElapsedEventArgs e)
    {
        ClearExpiredDocuments();
    }

    public static DocumentInfo GetDocument(string processName, int? processId)
    {
        var documentMetadata = GetDocumentMetadata(processName, processId);
        return documentMetadata is null ?
            null :
            GetDocumentInfo(documentMetadata);
    }

    /// <summary>
    /// Returns null when no document name can be derived, for example when a "url" message holds
    /// text that yields no URL.
    /// </summary>
    private static DocumentInfo GetDocumentInfo(BrowserMessage message)
    {
        if (message.DocumentType is null)
        {
            // A message without a type is treated as media: GetMedia sets a type and calls back
            // here once. This changes the cached message itself.
            return GetMedia(message);
        }

        var document = message.DocumentName ?? GetUrl(message.Document, message.DocumentType);

        if (document is null)
        {
            return null;                            
        }

        var documentGroup = message.DocumentGroup ?? GetDocumentGroupName(document, message.DocumentType);

        return new DocumentInfo
        {
            DocumentGroupName = documentGroup,
            DocumentName = document,
            DocumentType = message.DocumentType,
            Title = message.Title
        };
    }

    private static DocumentInfo GetMedia(BrowserMessage message)
    {
        message.Document = message.Url;
        message.DocumentType = "media";

        return GetDocumentInfo(message);
    }

    private static string GetUrl(string document, string documentType)
    {
        var isStringUrl = documentType == "url";

        if (isStringUrl)
        {
            var url = UrlHelper.ExtractUrl(document);
            
            return url?.ToString();
        }

        return document;
    }

    /// <summary>
    /// For "url" the group is the host, for "file" the file name (a document of "docs/report.txt"
    /// gives "report.txt"), and for other types, such as media, the document itself.
    /// </summary>
    private static string GetDocumentGroupName(string document, string documentType)
    {
        var isStringUrl = documentType == "url";

        if (isStringUrl)
        {
            var url = UrlHelper.ExtractUrl(document);

            return url?.Host;
        }
        else
        {
            var isStringFile = documentType == "file";

            if (isStringFile)
            {
                return Path.GetFileName(document);
            }
        }

        return document;
    }

    public static bool IsPrivate(string processName, int? processId)
    {
        var document = GetDocumentMetadata(processName, processId);
        // A missing message or an unset flag counts as not private.
        return document?.IsPrivate ?? false;
    }

    private static BrowserMessage GetDocumentMetadata(string processName, int? processId)
    {
        // The id cache is tried first. If it has no entry, the name cache is tried with the mapped
        // name, or else the lowercased process name.
        return DocumentCacheById.GetValueOrDefault(processId) 
                ?? DocumentCacheByProcessName.GetValueOrDefault((_mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower()) ?? processName.ToLower());
    }
}
