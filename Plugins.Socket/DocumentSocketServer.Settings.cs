using System;

namespace Plugins.Socket;

public partial class DocumentSocketServer
{
    /// <summary>The loopback port the browser extensions connect to: setting PLUGINS_SOCKET_PORT, default 8181.</summary>
    private static int Port =>
        int.TryParse(Environment.GetEnvironmentVariable("PLUGINS_SOCKET_PORT"), out var port) ? port : 8181;

    /// <summary>Forgets the browser messages not refreshed within the expiration time, so a closed browser's page is not reported for ever.</summary>
    private void ClearExpiredDocuments()
    {
        var expiration = TimeSpan.FromMinutes(_lruCacheValueExpirationTime);
        DocumentCacheById.RemoveExpired(expiration);
        DocumentCacheByProcessName.RemoveExpired(expiration);
    }
}
