/*
 * Names shared by the plugin's registrations and data. SourceTypeName and TimelineTypeName hold
 * the same value but key different registries, so changing one must be checked against the other's
 * uses.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarLoaderPluginConstants
	{
		public const string SourceTypeName = "ManicTime/ExchangeCalendar";
		public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
		public const string ExchangeCalendarSensor = "ExchangeCalendar";
		public const string SubjectAttribute = "Subject";
		public const string LocationAttribute = "Location";
		public const string ParticipantsAttribute = "Participants";
		public const string ResourcesAttribute = "Resources";
		public const string CategoriesAttribute = "Categories";
	}
}
