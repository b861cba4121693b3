/*
 * Exchange calendar timeline whose settings live in the base Properties dictionary, each under its
 * own property name, and are read back through GetPropertyValueOrDefault. GetEvents reads
 * "username" and "password" from the same dictionary and checks AccessToken to choose the Office
 * 365 path. Setters write straight into Properties, so these values are stored with the timeline's
 * other properties.
 */
using System.Collections.Concurrent;
using System.Xml.Serialization;

using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarTimeline : Timeline
	{
		public int Color
		{
			get => GetPropertyValueOrDefault<int>("Color");
			set => Properties["Color"] = value;
		}

		/// <summary>
		/// A non-null token makes GetEvents use Office 365 when no username/password pair is
		/// stored.
		/// </summary>
		public string AccessToken
		{
			get => GetPropertyValueOrDefault<string>("AccessToken");
			set => Properties["AccessToken"] = value;
		}

		public int[] SerializedTokenCache
		{
			get => GetPropertyValueOrDefault<int[]>("SerializedTokenCache");
			set => Properties["SerializedTokenCache"] = value;
		}

		public string ValidUntilUtc
		{
			get => GetPropertyValueOrDefault<string>("ValidUntilUtc");
			set => Properties["ValidUntilUtc"] = value;
		}

		public string SerializedTokenCacheFormat
		{
			get => GetPropertyValueOrDefault<string>("SerializedTokenCacheFormat");
			set => Properties["SerializedTokenCacheFormat"] = value;
		}

		public string ExchangeCalendarId
		{
			get => GetPropertyValueOrDefault<string>("ExchangeCalendarId");
			set => Properties["ExchangeCalendarId"] = value;
		}

		public ExchangeCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName,
		                                System.Func<Timeline, string> getDefaultDisplayName)
			: base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
		{
		}
	}
}
