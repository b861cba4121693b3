// The example host: loads every part as the host does, then answers one command a line (see README).
using Finkit.ManicTime.Plugins.Activities;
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
    var timeline = words.Length > 1 && words[0] is "edit" or "day" or "search" ? host.ReadTimeline(File.ReadAllText(words[1])) : null;
    if (words.Length == 0)
        continue;
    switch (words[0])
    {
        case "plugins":
            foreach (var plugin in host.Plugins)
                Console.WriteLine($"plugin: {plugin.GetType().FullName}");
            foreach (var timelineType in host.Timelines.TimelineTypes.Keys)
                Console.WriteLine($"timeline type: {timelineType}");
            foreach (var sourceType in host.Timelines.SourceTypes.Values)
                Console.WriteLine($"source type: {sourceType.Name} ({sourceType.GetDisplayName()}: {sourceType.GetDescription?.Invoke()}; icon {sourceType.Icon32Path})");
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
        case "edit":
            var wizard = host.EditTimeline(timeline);
            foreach (var property in wizard.GetType().GetProperties())
                Console.WriteLine($"{property.Name}: {property.GetValue(wizard)}");
            break;
        case "day" when words.Length == 4:
        case "search" when words.Length == 4:
            var (from, to) = (DateTime.Parse(words[2]), DateTime.Parse(words[3]));
            try
            {
                foreach (var activity in words[0] == "day" ? host.LoadDayView(timeline, from, to) : host.Search(timeline, from, to))
                    Print(activity);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex);
            }
            Console.WriteLine("end of activities");
            break;
        default:
            Console.WriteLine($"unknown command: {line}");
            break;
    }
}

static void Print(Activity activity)
{
    Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm} {activity.DisplayName}" +
                      $" | group: {activity.Group?.DisplayName ?? activity.Group?.Id} #{activity.Group?.Color:X6}" +
                      (activity.IsActive ? "" : " | inactive") +
                      string.Concat((activity.Attributes ?? new()).Select(a => $" | {a.Key}: {a.Value}")));
}
