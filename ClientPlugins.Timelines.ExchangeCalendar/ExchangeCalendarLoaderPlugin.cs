/*
 * Registers the Exchange calendar plugin with the host, doing all of it in the constructor. It
 * adds a timeline type that allows several instances and puts the Office 365 authentication,
 * calendar and credential types into the service registry. It also registers factories for the
 * timeline and its SingleGroupActivity entities. Under one source type name it registers an
 * activity fetcher, a day-view loader and the add-timeline wizard's view model factory.
 */
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	[Plugin]
	public class ExchangeCalendarLoaderPlugin
	{
		public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator,
		                                    ITimelineTypeRegistry timelineTypeRegistry,
		                                    ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder,
		                                    PluginContext pluginContext, IServiceRegistry serviceRegistry)
		{
			this.translator = translator;

			// The display-name lambda asks the translator each time it runs, so the name follows
			// the current language rather than being fixed at registration.
			var timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
					() => this.translator.GetTranslation(
						"[trans:ManicTime.Plugin.ExchangeCalendar.TimelineTypeDisplayName]Outlook")
				)
				.WithAllowMultipleInstances(true);

			timelineTypeRegistry.RegisterTimeline(timelineType);

			serviceRegistry.RegisterInstance<Office365Authentication>();
			serviceRegistry.RegisterInstance<Office365CalendarService>();
			serviceRegistry.RegisterInstance<Office365Credentials>();

			var exchangeCalendarDayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();

			// Each call builds a fresh timeline whose default display name is read from its
			// timeline type.
			timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(
				ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
				() => new ExchangeCalendarTimeline(timelineType, "<TimelineTypeName>", "<GenericTypeName>",
					timeline => timeline.TimelineType.GetDefaultDisplayName()));

			timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(
				ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());

			// The description lambda captures the constructor parameter while the name lambda uses
			// the field; both resolve translations lazily.
			sourceTypeRegistry
				.RegisterSourceType(
					new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName,
						() => this.translator.GetTranslation("[trans:ManicTime.Plugin.ExchangeCalendar.Name]Outlook"), SourceTags.Plugin)
						.WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
						.WithIcon32Path(@"Resources\Timeline_Icon_ExchangeCalendar_32x32.png")
						.WithGetDescription(() => translator.GetTranslation(
							"[trans:ManicTime.Plugin.ExchangeCalendar.Description]Events from calendar on Microsoft Outlook 365")));
			// The fetcher and the day-view loader are both keyed by SourceTypeName, which ties
			// them to the source type registered just above.
			sourceTypeRegistry
				.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());
			sourceTypeRegistry
				.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarDayViewLoader);
			// The method group passed here is the factory itself, so the wizard view model is
			// resolved through serviceLocator each time the factory is invoked, not once at
			// registration.
			sourceTypeRegistry
				.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName,
					serviceLocator
						.GetInstance<Wizard.AddExchangeCalendarSourceTimelineViewModel>);
		}

		/// <summary>
		/// Kept as a field because the registered lambdas call it after the constructor has
		/// returned.
		/// </summary>
		private readonly ITranslator translator;
	}
}
