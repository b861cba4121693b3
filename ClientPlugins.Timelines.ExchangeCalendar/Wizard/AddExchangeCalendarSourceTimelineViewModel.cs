/*
 * Drives the single wizard page that sets a timeline's display name and update interval and checks
 * that the Office 365 calendar can be reached. For an edited timeline, OnViewLoaded copies its
 * values into the page, passes a stored token to the credentials object and runs the connection
 * test. TestConnection refreshes the token, fetches today's calendar items and records the outcome
 * in bindable properties. Validation starts on a worker task but runs on the UI dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
	public partial class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly Finkit.ManicTime.Common.Core.ITimelineFactory _timelineFactory;

		private readonly ITimelineEntityFactory _timelineEntityFactory;

		private readonly Office365Authentication _authentication;

		private readonly Office365Credentials _credentials;

		private readonly Office365CalendarService _service;

		private readonly Finkit.ManicTime.Common.Servers.Repositories.IPE _repoIpe;

		private readonly Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings _globalAppSettings;

		/// <summary>
		/// Set once an existing timeline is loaded, which changes the flag passed to the token
		/// refresh.
		/// </summary>
		private bool _isEditingTimeline;

		private DelegateCommand _testConnectionCommand;

		private string _updateInterval;

		private string _title;

		private bool _connectionStatusVisible;

		private bool _isAuthSuccess;

		private Exception _error;

		public DelegateCommand TestConnectionCommand
		{
			get
			{
				return _testConnectionCommand;
			}
			set
			{
				_testConnectionCommand = value;
			}
		}

		/// <summary>
		/// Kept as text for binding; validation replaces an empty or non-integer value with "1".
		/// </summary>
		public string UpdateInterval
		{
			get
			{
				return _updateInterval;
			}
			set
			{
				if (_updateInterval != value)
				{
					_updateInterval = value;
					OnPropertyChanged("UpdateInterval");
				}
			}
		}

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title != value)
				{
					_title = value;
					OnPropertyChanged("Title");
				}
			}
		}

		public bool ConnectionStatusVisible
		{
			get
			{
				return _connectionStatusVisible;
			}
			set
			{
				if (_connectionStatusVisible != value)
				{
					_connectionStatusVisible = value;
					OnPropertyChanged("ConnectionStatusVisible");
				}
			}
		}

		public bool IsAuthSuccess
		{
			get
			{
				return _isAuthSuccess;
			}
			set
			{
				if (_isAuthSuccess != value)
				{
					_isAuthSuccess = value;
					OnPropertyChanged("IsAuthSuccess");
				}
			}
		}

		public Exception Error
		{
			get
			{
				return _error;
			}
			set
			{
				if (_error != value)
				{
					_error = value;
					OnPropertyChanged("Error");
				}
			}
		}

		/// <summary>
		/// Name and Title start with the same localized prompt, and the interval defaults to "1"
		/// until an edited timeline supplies its own.
		/// </summary>
		public AddExchangeCalendarSourceTimelineViewModel(Finkit.ManicTime.Common.Core.ITimelineFactory timelineFactory, 
			ITimelineEntityFactory timelineEntityFactory, 
			Office365Credentials credentials, 
			Office365Authentication authentication,
			Office365CalendarService office365CalenderService,
			Finkit.ManicTime.Common.Servers.Repositories.IPE iIpe,
			Finkit.ManicTime.Shared.AppSettings.GlobalAppSettings globalAppSettings)
		{
			_timelineFactory = timelineFactory;
			_timelineEntityFactory = timelineEntityFactory;
			_credentials = credentials;
			_authentication = authentication;
			_service = office365CalenderService;
			_repoIpe = iIpe;
			_globalAppSettings = globalAppSettings;
			base.Name = Finkit.ManicTime.Common.Localization.Translation.Current["Wizard_SpecifyDisplayName"];
			Title = Finkit.ManicTime.Common.Localization.Translation.Current["Wizard_SpecifyDisplayName"];
			UpdateInterval = "1";
			base.HelpTopic = Finkit.ManicTime.Common.WebTopics.HelpAddExchangeTimeline;
			IsAuthSuccess = false;
			TestConnectionCommand = new DelegateCommand(TestConnection)
			{
				CanExecute = true
			};
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			if (base.State.EditedTimeline != null)
			{
				this.Title = ((string.IsNullOrEmpty(base.State.EditedTimeline.DisplayName)) ? Finkit.ManicTime.Common.Localization.Translation.Current["Plugin_UntitledTimelineName"] : base.State.EditedTimeline.DisplayName);
				// Shown in seconds: 60 seconds gives "60", while a fractional value fails
				// int.TryParse during validation and is reset to "1".
				UpdateInterval = base.State.EditedTimeline.UpdateInterval.TotalSeconds.ToString();
				// The edited timeline must be an ExchangeCalendarTimeline; any other type throws
				// here, after Title and UpdateInterval were already set.
				ExchangeCalendarTimeline exchangeCalendarTimeline = (ExchangeCalendarTimeline)base.State.EditedTimeline;
				// Without a stored token, the credentials object is not touched here.
				if (exchangeCalendarTimeline.AccessToken != null)
				{
					_credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
				}
				// Must be set before TestConnection runs so the refresh receives false for an
				// edited timeline.
				this._isEditingTimeline = true;

				TestConnection();
			}
		}

		/// <summary>
		/// async void, so callers do not wait for it; every exception is caught below. Error is
		/// cleared and the status hidden first, so a rerun does not show the previous outcome.
		/// </summary>
		private async void  TestConnection()
		{
			try
			{
				this.Error = null;
				this.ConnectionStatusVisible = false;
				await _authentication.RefreshTokenSilentlyAsync(!_isEditingTimeline).ConfigureAwait(false);
				// Asking for today's items, from midnight to midnight, is the actual reachability
				// check; the returned items are not used.
				await _service.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
				this.IsAuthSuccess = true;
			}
			catch (Exception ex)
			{
				// A failure in either call lands here: the exception is logged, kept in Error for
				// the view, and the status is shown.
				this.Error = ex;
				ApplicationLog.WriteError(ex);
				this.IsAuthSuccess = false;
				this.ConnectionStatusVisible = true;
			}
		}

		/// <summary>
		/// Validation runs on a pool thread; ValidatePage hands the work to the UI dispatcher and
		/// blocks until it finishes.
		/// </summary>
		public override Task<bool> CanMoveToNextPage()
		{
			return Task.Run(this.ValidatePage);
		}

		/// <summary>
		/// An edited timeline keeps its color; a new one gets random channels, each 0 to 254
		/// because Next's upper bound is exclusive.
		/// </summary>
		private int GetTimelineColor()
		{
			if (base.State.EditedTimeline != null)
			{
				return ((ExchangeCalendarTimeline)base.State.EditedTimeline).Color;
			}
			Random random = new Random();
			return ColorHelper.RgbValuesToColor((byte)random.Next(0, 255), (byte)random.Next(0, 255), (byte)random.Next(0, 255));
		}

		/// <summary>
		/// No next page: together with IsLastPage returning true, this page ends the wizard.
		/// </summary>
		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		public override bool IsLastPage
		{
			get
			{
				return true;
			}
		}

		private bool ValidatePage()
		{
			return Application.Current.Dispatcher.Invoke(this.ValidatePageInternal);
		}

		private bool ValidatePageInternal()
		{
			if (string.IsNullOrEmpty(this.UpdateInterval))
			{
				this.UpdateInterval = "1";
			}
			// For example "abc" or "2.5" fails to parse and becomes "1", while "15" stays.
			if (!int.TryParse(this.UpdateInterval, out _))
			{
				this.UpdateInterval = "1";
			}

			if (IsEntryValid())
			{
				return true;
			}
			// When IsEntryValid rejects the entry, the status is shown and the wizard does not
			// advance.
			this.ConnectionStatusVisible = true;
			return false;
		}
	}
}
