// The example host: loads every part as the host does, then answers one command a line (see README).
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

var contentIndex = Array.IndexOf(args, "--content");
var contentRoot = contentIndex >= 0 ? args[contentIndex + 1] : Directory.CreateTempSubdirectory("plugin-content").FullName;
var host = new PluginHost();
host.LoadFrom(AppContext.BaseDirectory, contentRoot);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    switch (words[0])
    {
        case "plugins":
            foreach (var plugin in host.Plugins)
                Console.WriteLine($"plugin: {plugin.GetType().FullName}");
            foreach (var retreiver in host.DocumentRetreivers)
                Console.WriteLine($"document retriever: {retreiver.GetType().FullName}");
            foreach (var provider in host.Services.GetAll<IApplicationStatusProvider>())
                Console.WriteLine($"status provider: {provider.GetType().FullName}");
            break;
        case "document" when words.Length == 4:
            var application = new ApplicationInfo { ProcessName = words[1], ProcessId = int.Parse(words[2]), WindowTitle = words[3] };
            var document = host.GetDocument(application);
            Console.WriteLine(document == null
                ? "no document"
                : $"group: {document.DocumentGroupName}; name: {document.DocumentName}; type: {document.DocumentType}");
            Console.WriteLine($"status: {host.GetStatus(new ActiveProcess { ProcessName = words[1], ProcessId = application.ProcessId.Value })}");
            break;
        default:
            Console.WriteLine($"unknown command: {line}");
            break;
    }
}
