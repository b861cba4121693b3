// Stand-in for the host program: timelines, their entities, and the registries the parts fill.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Attributes;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        private readonly Func<string> getDefaultDisplayName;

        public TimelineType(string spec, string name, Func<string> getDefaultDisplayName)
        {
            Spec = spec;
            Name = name;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public string Spec { get; }
        public string Name { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allow)
        {
            AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName() => getDefaultDisplayName();
    }

    public class Timeline
    {
        public Timeline()
        {
        }

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            DisplayName = getDefaultDisplayName(this);
        }

        public Guid Guid { get; set; } = Guid.NewGuid();
        public TimelineType TimelineType { get; }
        public string TimelineKey { get; set; }
        public string DisplayName { get; set; }
        public string SourceAddress { get; set; }
        public string SourceTypeName { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public object Timestamp { get; set; }
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>The property's value as <typeparamref name="T"/>, converting values that came from JSON.</summary>
        public T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
                return default;
            return value is T typed ? typed : (value as JToken ?? JToken.FromObject(value)).ToObject<T>();
        }
    }
}

namespace Finkit.ManicTime.Plugins.Attributes
{
    public class StringAttributeKey
    {
        public StringAttributeKey(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public string Value { get; }
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string Id { get; set; }
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string AdditionalData { get; set; }
        public bool IsActive { get; set; } = true;
        public Group Group { get; set; }
        public string Payload { get; set; }
        public Dictionary<string, string> Attributes { get; set; }

        public void SetStringAttributes(IEnumerable<StringAttributeKey> attributes)
        {
            Attributes ??= new Dictionary<string, string>();
            foreach (var attribute in attributes)
                Attributes[attribute.Key] = attribute.Value;
        }
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : new();
    }

    public static class ObjectExtensions
    {
        public static T With<T>(this T item, Action<T> set)
        {
            set(item);
            return item;
        }
    }

    /// <summary>Day numbers: whole days since 0001-01-01.</summary>
    public static class ManicTimeDateTimeHelper
    {
        public static DateTime GetDateTimeFromDate(int date) => new DateTime(date * TimeSpan.TicksPerDay);

        public static int GetDateFromDateTime(DateTime time) => (int)(time.Ticks / TimeSpan.TicksPerDay);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }

    public enum SourceTags
    {
        Plugin
    }

    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, SourceTags tags)
            : this(name, getDisplayName)
        {
        }

        public SourceType(string name, Func<string> getDisplayName, int order = 0, bool iocAware = true)
        {
            Name = name;
            GetDisplayName = getDisplayName;
        }

        public string Name { get; }
        public Func<string> GetDisplayName { get; }
        public Func<string> GetDescription { get; private set; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string path)
        {
            Icon32Path = path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            GetDescription = getDescription;
            return this;
        }
    }

    /// <summary>Keeps what the parts register, by timeline or source type name.</summary>
    public class TimelineRegistry : Shared.Plugins.ServiceProviders.Manager.ISourceTypeRegistry, Client.ActivityTimelines.ITimelineTypeRegistry, ITimelineEntityFactory, Common.Core.ITimelineFactory
    {
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new Dictionary<string, TimelineType>();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new Dictionary<string, Func<Timeline>>();
        public Dictionary<string, Func<object>> EntityFactories { get; } = new Dictionary<string, Func<object>>();
        public Dictionary<string, SourceType> SourceTypes { get; } = new Dictionary<string, SourceType>();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new Dictionary<string, IActivityFetcher>();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new Dictionary<string, IDayViewLoader>();
        public Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>> WizardFactories { get; } = new Dictionary<string, Func<WizardModel<TimelineEditorWizardState>>>();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.Name] = timelineType;
        public void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline => TimelineFactories[timelineTypeName] = factory;
        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) => EntityFactories[timelineTypeName] = () => factory();
        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;
        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;
        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;
        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory) => WizardFactories[sourceTypeName] = factory;

        public T Create<T>(Timeline timeline) where T : new() =>
            timeline.TimelineType != null && EntityFactories.TryGetValue(timeline.TimelineType.Name, out var factory) && factory() is T entity
                ? entity
                : new T();

        public Timeline Create(string sourceTypeName, string pluginId)
        {
            var timeline = TimelineFactories[sourceTypeName]();
            timeline.SourceTypeName = sourceTypeName;
            return timeline;
        }
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    using Finkit.ManicTime.Client.Plugins;

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory);
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public interface ITimelineFactory
    {
        Timeline Create(string sourceTypeName, string pluginId);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public class SaveTimelineResult
    {
        public object Timestamp { get; set; }
    }

    /// <summary>Saves timelines; the stand-in keeps them in memory.</summary>
    public class TimelinesMessageClient
    {
        private long lastTimestamp;

        public Dictionary<Guid, Timeline> SavedTimelines { get; } = new Dictionary<Guid, Timeline>();

        public Task<SaveTimelineResult> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            lock (SavedTimelines)
                SavedTimelines[timeline.Guid] = timeline;
            return Task.FromResult(new SaveTimelineResult { Timestamp = Interlocked.Increment(ref lastTimestamp) });
        }
    }
}
