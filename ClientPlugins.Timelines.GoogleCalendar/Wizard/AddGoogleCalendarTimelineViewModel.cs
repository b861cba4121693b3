/*
 * Runs a wizard page that links a timeline to Google Calendar. For a new timeline, the user
 * authorizes first: credentials are fetched under a per-page id, and then the calendar list is
 * loaded. For an existing timeline, the list is loaded with the timeline's own key, and calendars
 * missing from its saved selection are unchecked. When the wizard advances, ApplyToTimeline runs
 * on the UI dispatcher, builds or updates the timeline, and hands it to the wizard state. Cancel
 * aborts an authorization in progress through the shared cancellation source.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory timelineFactory;
		private readonly GoogleCalendarService googleCalendarService;
		private DelegateCommand authorizeCommand;
		private string title;
		private bool connectionStatusVisible;
		private Exception error;
		private GoogleCalendarListItem[] calendarList;
		private bool calendarListVisible;
		/// <summary>
		/// Created once per view model. It is passed to credential retrieval and to the calendar
		/// list request for a new timeline, and it becomes that timeline's TimelineKey.
		/// </summary>
		private readonly string usageId = Guid.NewGuid().ToString();
		private UserCredential userCredential;
		/// <summary>
		/// Non-null only while OnAuthorize is awaiting credentials. OnCancel uses it to tell
		/// whether there is anything to cancel.
		/// </summary>
		private CancellationTokenSource cts;

		public DelegateCommand AuthorizeCommand
		{
			get { return authorizeCommand;}
			private set { authorizeCommand = value; }
		}

		public string Title
		{
			get { return title; }
			set
			{
				if (title == value)
					return;
				title = value;
				OnPropertyChanged("Title");
			}
		}

		public bool ConnectionStatusVisible
		{
			get { return connectionStatusVisible; }
			set
			{
				if (connectionStatusVisible == value)
					return;
				connectionStatusVisible = value;
				OnPropertyChanged("ConnectionStatusVisible");
				// ConnectionSuccessful is computed rather than stored, so its change is raised
				// together with the visibility change.
				OnPropertyChanged("ConnectionSuccessful");
			}
		}

		public Exception Error
		{
			get { return error; }
			set
			{
				if (error == value)
					return;
				error = value;
				OnPropertyChanged("Error");
				// Assigning a new error shows it to the user at once. OnAuthorize clears the
				// backing field directly, which skips both the notification and the display.
				ViewHelper.ShowError(WindowHost, error);
			}
		}

		public GoogleCalendarListItem[] CalendarList
		{
			get { return calendarList; }
			set
			{
				if (calendarList == value)
					return;
				calendarList = value;
				OnPropertyChanged("CalendarList");
			}
		}

		public bool CalendarListVisible
		{
			get { return calendarListVisible; }
			set
			{
				if (calendarListVisible == value)
					return;
				calendarListVisible = value;
				OnPropertyChanged("CalendarListVisible");
			}
		}

		public bool ConnectionSuccessful
		{
			// True when editing an existing timeline or once credentials were obtained, provided
			// no error has been recorded.
			get { return (State.EditedTimeline != null || userCredential != null) && Error == null; }
		}

		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.googleCalendarService = googleCalendarService;
			Name = Translation.Current["ClientPlugins.Timelines.GoogleCalendar.006"];
			Title = Translation.Current["ClientPlugins.Timelines.GoogleCalendar.006"];
			HelpTopic = WebTopics.HelpAddGoogleTimeline;

			AuthorizeCommand = new DelegateCommand(OnAuthorize);
		}

		/// <summary>
		/// Existing timelines load their calendars right away and keep the authorize button
		/// disabled. Only new timelines need authorization.
		/// </summary>
		public async override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			bool isNewTimeline = State.EditedTimeline == null;

			if (!isNewTimeline)
			{
				Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["ClientPlugins.Timelines.GoogleCalendar.007"] : State.EditedTimeline.DisplayName;

				try
				{
					await GetCalendarListAsync();
				}
				catch (Exception exception)
				{
					Error = exception;
				}
			}

			AuthorizeCommand.CanExecute = isNewTimeline;
		}

		private async void OnAuthorize()
		{
			try
			{
				error = null;
				IsRefreshing = true;
				ShowCancelButton = true;
				cts = new CancellationTokenSource();
				// If the user cancels, the resulting OperationCanceledException is swallowed.
				// userCredential is then left as it was, since it is assigned only when the await
				// completes.
				await RetrieveCredentialsAsync(cts.Token);
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exception)
			{
				userCredential = null;
				Error = exception;
			}
			finally
			{
				ShowCancelButton = false;
				IsRefreshing = false;
				cts = null;
			}

			try
			{
				// The list is requested only with credentials. After a cancel or failure this is
				// skipped, but the connection status is still shown below.
				if (userCredential != null)
					await GetCalendarListAsync();
			}
			catch (Exception exception)
			{
				Error = exception;
			}

			OnPropertyChanged("ConnectionSuccessful");
			ConnectionStatusVisible = true;
		}

		private async Task<bool> RetrieveCredentialsAsync(CancellationToken cancellationToken)
		{
			userCredential = await googleCalendarService.GetCredentialsAsync(usageId, cancellationToken);
			return userCredential != null;
		}

		private async Task GetCalendarListAsync()
		{
			// For a new timeline EditedTimeline is null, so the cast yields null and the per-page
			// id is used.
			var googleTimeline = (GoogleCalendarTimeline) State.EditedTimeline;
			if (googleTimeline == null)
			{
				CalendarList = await googleCalendarService.GetCalendarList(usageId);
			}
			else
			{
				CalendarList = await googleCalendarService.GetCalendarList(googleTimeline.TimelineKey);
				// Without a saved selection, the checks are kept as the service returned them.
				// Otherwise, any calendar whose Id is absent from CalendarsToShow is unchecked,
				// and none is re-checked.
				if (googleTimeline.CalendarsToShow != null)
				{
					EnumerableHelper.Each(CalendarList, l =>
					{
						if (googleTimeline.CalendarsToShow.Contains(l.Id) == false)
							l.IsChecked = false;
					});
				}
			}

			CalendarListVisible = true;
		}

		private bool ApplyToTimeline()
		{
			ConnectionStatusVisible = false;

			GoogleCalendarTimeline timeline;

			if (State.EditedTimeline == null)
			{
				// A new timeline cannot be saved before authorization. This returns false without
				// showing an error.
				if (userCredential == null)
					return false;

				timeline = (GoogleCalendarTimeline) timelineFactory.Create(
					GoogleCalendarTimeline.SourceType, 
					GoogleCalendarPluginInfo.PluginId);
				timeline.SourceAddress = "";
				timeline.TimelineKey = usageId;
				timeline.SourceTypeName = GoogleCalendarTimeline.SourceType;
			}
			else
				timeline = (GoogleCalendarTimeline)State.EditedTimeline;

			timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["ClientPlugins.Timelines.GoogleCalendar.008"] : Title;
			timeline.UpdateInterval = TimeSpan.FromMinutes(5);

			// CalendarList is null if it was never loaded, which is treated as empty and leads to
			// the error below.
			var checkedCalendarList = (CalendarList ?? new GoogleCalendarListItem[0]).Where(l => l.IsChecked).ToArray();

			if (checkedCalendarList.Any() == false)
			{
				Error = new ArgumentException(Translation.Current["ClientPlugins.Timelines.GoogleCalendar.010"]);
				ConnectionStatusVisible = true;
				return false;
			}
			
			timeline.CalendarsToShow = checkedCalendarList.Select(l => l.Id).ToArray();

			if (State.EditedTimeline == null)
			{
				State.AddTimeline(timeline);
			}
			else
			{
				State.UpdateTimeline(timeline);
			}

			return true;
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		public override bool IsLastPage
		{
			get { return true; }
		}

		public async override Task<bool> CanMoveToNextPage()
		{
			// ApplyToTimeline sets bound properties and may show an error dialog, so it is
			// marshalled onto the UI dispatcher from the background task.
			return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => ApplyToTimeline()));
		}

		protected override void OnCancel()
		{
			// Cancellation only acts during authorization, in which case it also closes the wizard
			// with Cancel; otherwise this override does nothing.
			if (cts != null)
			{
				cts.Cancel();
				OnCloseRequested(MessageButtons.Cancel);
			}
		}
	}
}
