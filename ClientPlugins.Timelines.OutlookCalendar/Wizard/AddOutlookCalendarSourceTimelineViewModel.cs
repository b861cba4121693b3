using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    /// <summary>
    /// The add/edit page of an Outlook calendar timeline: its title, categories choice and the calendars it shows.
    /// </summary>
    public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private string title;
        private bool useCategories;
        private OutlookCalendarModelItem[] calendarList;
        private Exception error;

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

        public bool UseCategories
        {
            get { return useCategories; }
            set
            {
                if (useCategories == value)
                    return;
                useCategories = value;
                OnPropertyChanged("UseCategories");
            }
        }

        public OutlookCalendarModelItem[] CalendarList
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

        public Exception Error
        {
            get { return error; }
            set
            {
                if (error == value)
                    return;
                error = value;
                OnPropertyChanged("Error");
                ViewHelper.ShowError(WindowHost, error);
            }
        }

        public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory)
        {
            this.timelineFactory = timelineFactory;
            Name = Translation.Current["ManicTime.Plugin.OutlookCalendar.Name"];
            Title = Translation.Current["ManicTime.Plugin.OutlookCalendar.Name"];
            HelpTopic = WebTopics.HelpAddOutlookTimeline;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);

            var timeline = (OutlookCalendarTimeline) State.EditedTimeline;
            if (timeline != null)
            {
                Title = string.IsNullOrEmpty(timeline.DisplayName) ? Translation.Current["Plugin_UntitledTimelineName"] : timeline.DisplayName;
                UseCategories = timeline.UseCategories;
            }

            try
            {
                CalendarList = OutlookCalendarImporter.GetCalendarFolders()
                    .Select(folder => new OutlookCalendarModelItem
                    {
                        OutlookCalendarFolder = folder,
                        IsChecked = timeline != null && timeline.OutlookCalendars.Any(c => c.OutlookCalendarId == folder.Id)
                    })
                    .ToArray();
            }
            catch (Exception exception)
            {
                Error = exception;
            }
        }

        private bool ApplyToTimeline()
        {
            var checkedCalendars = (CalendarList ?? new OutlookCalendarModelItem[0]).Where(c => c.IsChecked).ToArray();
            if (checkedCalendars.Any() == false)
            {
                Error = new ArgumentException("ManicTime.Plugin.OutlookCalendar.NoCalendarChecked");
                return false;
            }

            var timeline = (OutlookCalendarTimeline) (State.EditedTimeline ?? timelineFactory.Create(
                OutlookCalendarLoaderPlugin.SourceTypeName, typeof(OutlookCalendarTimeline).Assembly.GetName().Name));
            var shownCalendars = timeline.OutlookCalendars;

            timeline.DisplayName = string.IsNullOrEmpty(Title) ? Translation.Current["Plugin_UntitledTimelineName"] : Title;
            timeline.UseCategories = UseCategories;
            timeline.OutlookCalendars = checkedCalendars
                .Select(c => new OutlookCalendar
                {
                    Name = c.OutlookCalendarFolder.Name,
                    OutlookCalendarId = c.OutlookCalendarFolder.Id,
                    Color = shownCalendars.FirstOrDefault(s => s.OutlookCalendarId == c.OutlookCalendarFolder.Id)?.Color ?? NewCalendarColor()
                })
                .ToList();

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

        private static int NewCalendarColor()
        {
            var random = new Random();
            return ColorHelper.RgbValuesToColor((byte)random.Next(0, 255), (byte)random.Next(0, 255), (byte)random.Next(0, 255));
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => ApplyToTimeline()));
        }
    }
}
