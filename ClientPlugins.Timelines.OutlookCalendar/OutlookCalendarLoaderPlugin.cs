/*
 * Registers the calendar timeline with the host when the plugin is constructed. It registers a
 * timeline type that allows several instances, factories for timeline and entity objects, a day
 * view loader, a factory for the add-timeline view model, a source type entry, and an activity
 * fetcher. All of these are keyed by the same type name string. Display texts are passed as
 * translator delegates rather than fixed strings.
 */
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        private const string DisplayNameTranslation = "ManicTime.Plugin.OutlookCalendar.Name";
        public const string SourceTypeName = "ManicTime/OutlookCalendar";
        /// <summary>
        /// Same value as the source type name; every registration below uses this key.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/OutlookCalendar";

        public OutlookCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext)
        {
            this.translator = translator;

            // The default display name is a delegate, so the translation is looked up when the
            // name is requested.
            var outlookCalendarTimelineType = new TimelineType(
                pluginContext.Spec,
                TimelineTypeName,
                () => this.translator.GetTranslation("ManicTime.Plugin.OutlookCalendar.DefaultName"))
                .WithAllowMultipleInstances(true);

            // Each call builds a new timeline whose default display name comes from its timeline
            // type.
            timelineTypeRegistry.RegisterTimelineFactory(
                TimelineTypeName,
                () => new OutlookCalendarTimeline(
                    outlookCalendarTimelineType,
                    "ManicTime.Plugin.OutlookCalendar.Name",
                    "ManicTime.Plugin.OutlookCalendar.GenericName",
                    timeline => timeline.TimelineType.GetDefaultDisplayName()));

            timelineTypeRegistry.RegisterTimeline(outlookCalendarTimelineType);

            // Built once here, so every day view shares this one loader instance.
            var outlookCalendarDayViewLoader = objectBuilder.Build<OutlookCalendarDayViewLoader>();

            // Entities of this timeline are created as single-group activities.
            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, outlookCalendarDayViewLoader);

            // The view model is fetched from the service locator each time the factory runs, not
            // cached here.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, () => serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>());

            sourceTypeRegistry.RegisterSourceType(
                new SourceType(
                    TimelineTypeName,
                    () => this.translator.GetTranslation("ManicTime.Plugin.IA-OutlookCalendar.Add.Name"),
                    2000)
                .WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                .WithIcon32Path("Plugins/Timelines/OutlookCalendar/Resources/Icon32.png")
                .WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.IA-OutlookCalendar.Add.Description")));

            // Like the day view loader, the fetcher is built once and shared for the type.
            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());
        }
    }
}
