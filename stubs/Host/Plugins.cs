// Stand-in for the host program: plug-in loading and constructor injection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
    }
}

namespace Finkit.ManicTime.Shared.ObjectBuilding
{
    public interface IObjectBuilder
    {
        T Build<T>();
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    public class PluginContext
    {
        public PluginContext(string spec, string contentDir)
        {
            Spec = spec;
            ContentDir = contentDir;
        }

        public string Spec { get; }
        public string ContentDir { get; }
    }

    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
        void RegisterInstance<T>() where T : class;
    }

    public class ServiceContainer : IServiceRegistry, IServiceLocator, IObjectBuilder
    {
        private readonly Dictionary<Type, List<object>> instances = new Dictionary<Type, List<object>>();
        private readonly Dictionary<Type, Lazy<object>> singletons = new Dictionary<Type, Lazy<object>>();

        public void RegisterInstance<T>(T instance)
        {
            if (!instances.TryGetValue(typeof(T), out var list))
                instances[typeof(T)] = list = new List<object>();
            list.Add(instance);
        }

        public void RegisterInstance<T>() where T : class =>
            singletons[typeof(T)] = new Lazy<object>(() => Build(typeof(T)));

        public IEnumerable<T> GetAll<T>() =>
            instances.TryGetValue(typeof(T), out var list) ? list.Cast<T>() : Enumerable.Empty<T>();

        public T GetInstance<T>() => (T)Resolve(typeof(T));

        public T Build<T>() => (T)Build(typeof(T));

        private object Resolve(Type type)
        {
            if (instances.TryGetValue(type, out var list))
                return list[list.Count - 1];
            return singletons.TryGetValue(type, out var singleton) ? singleton.Value : Build(type);
        }

        private bool CanResolve(Type type) =>
            instances.ContainsKey(type) || singletons.ContainsKey(type) ||
            type.IsClass && !type.IsAbstract && type != typeof(string) && type.GetConstructors().Length > 0;

        public object Build(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)))
                ?? throw new InvalidOperationException($"No constructor of {type} can be resolved");
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }

    /// <summary>Loads the parts as the host does and keeps what they register.</summary>
    public class PluginHost
    {
        public PluginHost()
        {
            Services.RegisterInstance<IServiceRegistry>(Services);
            Services.RegisterInstance<IServiceLocator>(Services);
            Services.RegisterInstance<IObjectBuilder>(Services);
            Services.RegisterInstance<ITimelineTypeRegistry>(Timelines);
            Services.RegisterInstance<ISourceTypeRegistry>(Timelines);
            Services.RegisterInstance<ITimelineEntityFactory>(Timelines);
            Services.RegisterInstance<ITimelineFactory>(Timelines);
            Services.RegisterInstance<ITranslator>(new Translator());
            Services.RegisterInstance<IPE>(new PE());
            Services.RegisterInstance(new GlobalAppSettings());
            Services.RegisterInstance(new TimelinesMessageClient());
        }

        public TimelineRegistry Timelines { get; } = new TimelineRegistry();

        public ServiceContainer Services { get; } = new ServiceContainer();

        public List<object> Plugins { get; } = new List<object>();

        public IEnumerable<IDocumentRetreiver> DocumentRetreivers =>
            Services.GetAll<IDocumentRetreiver>()
                .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);

        /// <summary>Loads every assembly in <paramref name="directory"/> that is built against the host.</summary>
        public void LoadFrom(string directory, string contentRoot)
        {
            var hostName = typeof(PluginHost).Assembly.GetName().Name;
            foreach (var file in Directory.GetFiles(directory, "*.dll").OrderBy(f => f))
            {
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                if (assembly.GetReferencedAssemblies().Any(a => a.Name == hostName))
                    Load(assembly, contentRoot);
            }
        }

        public void Load(Assembly assembly, string contentRoot)
        {
            var name = assembly.GetName().Name;
            Services.RegisterInstance(new PluginContext(name, Directory.CreateDirectory(Path.Combine(contentRoot, name)).FullName));
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray(); // views need WPF, which this machine lacks
            }
            foreach (var type in types.Where(t => t.IsDefined(typeof(PluginAttribute))))
                Plugins.Add(Services.Build(type));
        }

        /// <summary>Asks the retrievers in call order; one that throws is logged and skipped.</summary>
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            foreach (var retreiver in DocumentRetreivers)
            {
                try
                {
                    var document = retreiver.GetDocument(application);
                    if (document != null)
                        return document;
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
            return null;
        }

        /// <summary>A timeline from JSON: its type name, key, display name and properties.</summary>
        public Timeline ReadTimeline(string json)
        {
            var description = JObject.Parse(json);
            var timeline = Timelines.Create((string)description["type"], null);
            timeline.TimelineKey = (string)description["key"];
            timeline.DisplayName = (string)description["displayName"] ?? timeline.DisplayName;
            foreach (var property in (JObject)description["properties"] ?? new JObject())
                timeline.Properties[property.Key] = property.Value is JValue value ? value.Value : property.Value;
            return timeline;
        }

        /// <summary>Opens the timeline's wizard page on it and waits until its properties stop changing for 2 seconds.</summary>
        public WizardModel<TimelineEditorWizardState> EditTimeline(Timeline timeline)
        {
            var wizard = Timelines.WizardFactories[timeline.TimelineType.Name]();
            var lastChange = DateTime.UtcNow;
            wizard.PropertyChanged += (_, _) => lastChange = DateTime.UtcNow;
            wizard.State = new TimelineEditorWizardState { EditedTimeline = timeline };
            wizard.OnViewLoaded(false);
            for (var waited = 0; waited < 150 && DateTime.UtcNow - lastChange < TimeSpan.FromSeconds(2); waited++)
                Thread.Sleep(100);
            return wizard;
        }

        /// <summary>The day view's activities of the timeline, once its loader reports them; none if it reports nothing within 10 seconds.</summary>
        public Activity[] LoadDayView(Timeline timeline, DateTime from, DateTime to)
        {
            var loaded = new TaskCompletionSource<Activity[]>();
            Timelines.DayViewLoaders[timeline.TimelineType.Name].BeginLoad(new Dictionary<Timeline, object> { [timeline] = timeline.Timestamp }, from, to,
                (results, error) =>
                {
                    if (error != null)
                        loaded.TrySetException(error);
                    else if (results.TryGetValue(timeline, out var result) && result != null)
                        loaded.TrySetResult(result.Activities);
                });
            return loaded.Task.Wait(TimeSpan.FromSeconds(10)) ? loaded.Task.Result : new Activity[0];
        }

        /// <summary>The activity fetcher's activities of the timeline from day <paramref name="from"/> to day <paramref name="to"/>.</summary>
        public Activity[] Search(Timeline timeline, DateTime from, DateTime to) =>
            Timelines.ActivityFetchers[timeline.TimelineType.Name]
                .Enumerate(timeline, from.FromUnshiftedDateTime(), to.FromUnshiftedDateTime(), "", false)
                .ToArray();

        /// <summary>The first verdict of the status providers, else Normal.</summary>
        public ApplicationStatus GetStatus(ActiveProcess process) =>
            Services.GetAll<IApplicationStatusProvider>().Select(p => p.GetApplicationStatus(process, 0)).FirstOrDefault(s => s != null)
            ?? ApplicationStatus.Normal;
    }
}
