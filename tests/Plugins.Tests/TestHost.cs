using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Plugins.Tests;

/// <summary>The parts loaded once, as the example host loads them.</summary>
public static class TestHost
{
    private static readonly Lazy<PluginHost> host = new(() =>
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        SocketPort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Environment.SetEnvironmentVariable("PLUGINS_SOCKET_PORT", SocketPort.ToString());
        Environment.SetEnvironmentVariable("OFFICE365_CLIENT_ID", Office365ClientId);
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_ID", "client-1");
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_CLIENT_SECRET", "secret-1");
        // Plugins.CustomTitle's per-user folder lies under the Internet cache, which has no path here: the working directory.
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory("plugin-tests").FullName;
        var loaded = new PluginHost();
        loaded.LoadFrom(AppContext.BaseDirectory, Environment.CurrentDirectory);
        return loaded;
    });

    public static PluginHost Instance => host.Value;

    public const string Office365ClientId = "00000000-0000-0000-0000-00000000c1d1";

    public static int SocketPort { get; private set; }

    public static ApplicationInfo App(string process, int? processId = 7, string title = "title") =>
        new() { ProcessName = process, ProcessId = processId, WindowTitle = title };

    /// <summary>What the parts log while <paramref name="action"/> runs.</summary>
    public static string ErrorsWhile(Action action)
    {
        var previous = Console.Error;
        var errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(previous);
        }
        return errors.ToString();
    }
}
