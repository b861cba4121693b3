using System;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	public partial class AddExchangeCalendarSourceTimelineViewModel
	{
		/// <summary>Once sign-in succeeded, creates or updates the timeline with this page's values and the signed-in token.</summary>
		private bool IsEntryValid()
		{
			if (!IsAuthSuccess)
			{
				return false;
			}

			var timeline = (ExchangeCalendarTimeline)(base.State.EditedTimeline ?? _timelineFactory.Create(
				ExchangeCalendarLoaderPluginConstants.SourceTypeName, typeof(ExchangeCalendarTimeline).Assembly.GetName().Name));
			timeline.DisplayName = Title;
			timeline.UpdateInterval = TimeSpan.FromSeconds(int.Parse(UpdateInterval));
			timeline.Color = GetTimelineColor();
			_credentials.SetTimelineOptions(timeline);

			if (base.State.EditedTimeline == null)
			{
				base.State.AddTimeline(timeline);
			}
			else
			{
				base.State.UpdateTimeline(timeline);
			}

			return true;
		}
	}
}
