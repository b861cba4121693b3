/*
 * Reads a Google account's calendars and events through the Google Calendar API with read-only
 * scope. Each public call first gets OAuth credentials for a timeline key, then builds a
 * CalendarService from them. The credentials are stored on disk in a FileDataStore at the key
 * path. GetCalendarEvents loads the color palette once into CalendarColors, lists the calendars
 * and filters them by the requested ids. It then fetches every page of events for each chosen
 * calendar into CalendarGroup objects. GetCalendarList maps the calendar list to checked list
 * items with a background brush.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Colors = System.Drawing.Color;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly FileDataStore _dataStore;

        public GoogleCalendarService(string keyPath)
        {
            _clientSecret = BusinessLogic.GoogleCalendarSettings.ClientSecret;
            _clientId = BusinessLogic.GoogleCalendarSettings.ClientId;

            // The second argument makes keyPath a full folder path rather than a folder name under
            // the user's application data.
            _dataStore = new FileDataStore(keyPath, true);
        }

        /// <summary>
        /// Holds the palette keyed by color id. It stays null until GetColors runs, and
        /// GetCalendarEvents treats it as a per-instance cache.
        /// </summary>
        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        public async Task GetColors(string timelineKey)
        {
            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);
          
            using var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credentials,
                ApplicationName = BusinessLogic.Client.Name,
                BaseUri = BusinessLogic.GoogleCalendarSettings.BaseUri
            });

            var colors = await service.Colors.Get().ExecuteAsync();

            CalendarColors = colors.Calendar;
        }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "This is an error message that we will not localize.")]
        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            var clientSecrets = new ClientSecrets
            {
                ClientId = _clientId,
                ClientSecret = _clientSecret
            };

            try
            {
                // The timeline key serves as the user id in the data store, so each timeline keeps
                // its own stored token. Without a stored token, the broker may ask the user to
                // authorize.
                var credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets,new[] { CalendarService.Scope.CalendarReadonly }, timelineKey, cancellationToken, _dataStore).ConfigureAwait(false);
                return credential;
            }
            catch (ArgumentException)
            {
                // An ArgumentException from the broker is reported here as missing client
                // credentials.
                throw new Exception("Client Secret and ID is missing, please restart ManicTime to restore default settings.");
            }
        }

        [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "This is an error message that we will not localize.")]
        public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[]? calendarIds)
        {

            // The palette is fetched only on the first call. Later calls reuse it, even for a
            // different timeline key.
            if (CalendarColors is null)
                await GetColors(timelineKey);


            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            using var service = new CalendarService(new BaseClientService.Initializer
            {
                HttpClientInitializer = credentials,
                ApplicationName = BusinessLogic.Client.Name,
                BaseUri = BusinessLogic.GoogleCalendarSettings.BaseUri
            });

            var calenderList = await service.CalendarList.List().ExecuteAsync();

            // A null calendarIds selects every calendar, while an empty array selects none. For
            // example, ids ["a"] against calendars a, b and c keeps only a.
            var choosenCalenderList = calenderList.Items.Where(entry => calendarIds == null || calendarIds.Contains(entry.Id)).AsEnumerable();

            var calendarGroups = new List<CalendarGroup>();

            foreach (var calendarEntry in choosenCalenderList)
            {
                // Calendars are fetched one after another, so the groups come out in calendar-list
                // order.
                var calendarEvents = await GetCalendarEvents(service, calendarEntry.Id, from, to);

                var calendar = new CalendarGroup
                {
                    Id = calendarEntry.Id,
                    Title = calendarEntry.Summary,
                    Color = CalendarColors[calendarEntry.ColorId].Background.ToRgb(),
                    CalendarEvents = calendarEvents.Items.Select(CalendarEvent.FromGoogleEvent).ToArray()
                };

                calendarGroups.Add(calendar);
            }

            return calendarGroups.ToArray();
        }

        public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
                var eventsListRequest = service.Events.List(calendarId);
                eventsListRequest.TimeMin = from;
                eventsListRequest.TimeMax = to;
                // Expands recurring events into separate instances, so each occurrence in the
                // range becomes its own item.
                eventsListRequest.SingleEvents = true;

                var eventsList = await eventsListRequest.ExecuteAsync();
                // Follows page tokens until none remains, reusing the same request. Each new
                // page's items are prefixed with everything gathered so far. Pages of 250, 250 and
                // 40 events therefore end as one Events object with 540 items and the last page's
                // metadata.
                while (eventsList.NextPageToken != null)
                {
                    eventsListRequest.PageToken = eventsList.NextPageToken;
                    var nextPage = await eventsListRequest.ExecuteAsync();
                    nextPage.Items = eventsList.Items.Concat(nextPage.Items).ToList();
                    eventsList = nextPage;
                }

            return eventsList;
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
                var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

                var service = new CalendarService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = credentials,
                    ApplicationName = BusinessLogic.Client.Name,
                BaseUri = BusinessLogic.GoogleCalendarSettings.BaseUri
                });

                var calenderList = await service.CalendarList.List().ExecuteAsync();

               return calenderList.Items.Select(this.ToGoogleCalendarListItem).ToArray();
        }

        private Color ToColor(int argb)
        {
            // Splits a packed ARGB integer into channels so that a WPF color can be built from
            // them. For example, 0xFF3366CC gives A 255, R 0x33, G 0x66 and B 0xCC.
            var color = Colors.FromArgb(argb);
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private GoogleCalendarListItem ToGoogleCalendarListItem(CalendarListEntry entry)
        {
            // Every calendar starts checked, so by default all of them are selected.
            return new GoogleCalendarListItem
            {
                IsChecked = true,
                Summary = entry.Summary,
                Id = entry.Id,
                Description = entry.Description,
                BackgroundColor = new SolidColorBrush(ToColor(entry.BackgroundColor.ToArgb()))
            };
        }
    }
}
