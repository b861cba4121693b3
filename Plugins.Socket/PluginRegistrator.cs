/*
 * Registers the plugin's services with the host when it loads the plugin. Both services read the
 * same static caches that the socket server fills.
 */
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

[Plugin]
public class PluginRegistrator
{
    public PluginRegistrator(IServiceRegistry serviceRegistry)
    {
        // Constructing the retriever starts the WebSocket server.
        var retreiver = new SocketDocumentRetreiver();
        
        serviceRegistry.RegisterInstance<IDocumentRetreiver>(retreiver);
        serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new SocketStatusProvider());
    }
}
