/*
 * Registers a Google Calendar timeline and source with the host application when the plugin is
 * constructed. A calendar service rooted in the plugin's content directory is registered as a
 * shared instance, together with an importer. A day view loader and an activity fetcher are built
 * through the object builder. The timeline type, its factories and the source type are all keyed
 * by one type name, and display names are fetched through the translator each time they are
 * requested.
 */
using ClientPlugins.Timelines.GoogleCalendar.Properties;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Platforms;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar
{
	[Plugin]
	public class GoogleCalendarLoaderPlugin
	{
		public const string SourceTypeName = "ManicTime/GoogleCalendar";
		public const string TimelineTypeName = "ManicTime/GoogleCalendar";
		private const string LoaderPluginName = "ManicTime.Plugin.GoogleCalendar.Name";

		public GoogleCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
		{
			GoogleCalendarService service = null;
			GoogleCalendarDayViewLoader dayViewLoader = null;
			TimelineType timelineType = null;
			{
				service = new GoogleCalendarService(pluginContext.ContentDir);
				serviceRegistry.RegisterInstance(service);
				dayViewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();
				serviceRegistry.RegisterInstance<GoogleCalendarImporter>();
			}
			// The lambda captures the timelineType variable rather than its current value, so it
			// uses whatever is assigned below and must not run before that assignment.
			timelineTypeRegistry.RegisterTimelineFactory<GoogleCalendarTimeline>(TimelineTypeName, () =>
			{
				return new GoogleCalendarTimeline(timelineType, TimelineTypeName, SourceTypeName, (t) => t.TimelineType.GetDefaultDisplayName());
			});
			{
				// Only one timeline of this type may exist, and its name is translated only when
				// it is asked for.
				timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(LoaderPluginName)).WithAllowMultipleInstances(false);
				timelineTypeRegistry.RegisterTimeline(timelineType);
				timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());
				sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());
				sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);
			}
			sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, () => serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>());
			{
				// Name and description are lambdas, so they are translated on request. The icon
				// path joins the shared images directory, which already ends in a slash, with the
				// file name.
				var sourceType = new SourceType(TimelineTypeName, () => translator.GetTranslation(LoaderPluginName), iocAware: false).WithHelpTopic(WebTopics.HelpAddGoogleTimeline).WithIcon32Path(ResourceDirs.GetImagesDirWithTrailingSlash() + "GoogleCalendar32.png").WithGetDescription(() => translator.GetTranslation(typeof(Resources)));
				sourceTypeRegistry.RegisterSourceType(sourceType);
			}
		}
	}
}
