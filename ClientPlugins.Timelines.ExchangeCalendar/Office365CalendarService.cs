/*
 * Fetches Office 365 calendar events over HTTP and turns them into appointments. GetCalendarItems
 * first makes sure the shared credentials hold a token valid for at least five more minutes. If
 * not, it authenticates or refreshes, and saves the timeline when one is given. It then sends a
 * bearer-authenticated GET and deserializes the "value" array of the JSON reply.
 * GetAppointmentsSortedByUpdateDate blocks on that call and maps the items, and GetParticipants
 * and GetResources split attendees by type into comma-separated names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Json;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication authentication;
        /// <summary>
        /// Supplies the access token and expiry; SaveAuth also writes this same object into the
        /// timeline's options.
        /// </summary>
        private readonly Office365Credentials globCredentials;
        private readonly TimelinesMessageClient timelinesMessageClient;

        public Office365CalendarService(Office365Credentials globCredentials,Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient)
        {
            this.globCredentials = globCredentials;
            this.authentication = authentication;
            this.timelinesMessageClient = timelinesMessageClient;
        }

        public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            await EnsureAuthenticated(timeline).ConfigureAwait(false);

            // Built after EnsureAuthenticated so the header carries any token that call just
            // renewed.
            AuthenticationHeaderValue headerValue = new AuthenticationHeaderValue("Bearer", globCredentials.AccessToken);

            using (var client = new System.Net.Http.HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("X-ClientService-EnableSlowTelemetry", "1");
                client.DefaultRequestHeaders.Authorization = headerValue;
                // Both bounds are formatted only to the minute, so any seconds in from and to are
                // dropped from the query.
                var response = await client.GetAsync($"{Office365Settings.Office365Events}?StartTime={from:yyyy-MM-dd HH:mm}&EndTime={to:yyyy-MM-dd HH:mm}").ConfigureAwait(false);

                // The body is read before the status check so a failure message can include the
                // server's error text.
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Status code: {response.StatusCode}\n, error message: {result}");
                }
                var value = JToken.Parse(result)["value"].ToString();
                var items = JsonConvert.DeserializeObject<Office365CalendarItem[]>(value, JsonSettings.Default);
                return items;
            }
        }

        /// <summary>The events in the range, most recently changed first.</summary>
        public IEnumerable<Office365Appointment> GetAppointmentsSortedByUpdateDate(Office365Credentials service, DateTime from, DateTime to, ExchangeCalendarTimeline timeline)
        {
            // Result blocks the calling thread until the request finishes. Null category or
            // attendee lists become empty lists, so GetParticipants and GetResources can enumerate
            // them directly.
            return GetCalendarItems(from, to, timeline).Result
                .OrderByDescending(item => item.lastModifiedDateTime)
                .Select(item => new Office365Appointment
                {
                    StartTime = item.start.dateTime.ToLocalTime(),
                    EndTime = item.end.dateTime.ToLocalTime(),
                    Subject = item.subject,
                    Location = item.location?.displayName,
                    Optional = new Office365AppointmentOptional
                    {
                        Categories = item.categories ?? new List<string>(),
                        Attendees = item.attendees ?? new List<Office365Attendee>()
                    }
                });
        }

        public string GetParticipants(Office365AppointmentOptional optional)
        {
            // Any attendee whose type is not exactly "resource" counts as a participant, including
            // one with a null type.
            return JoinAttendees(optional.Attendees.Where(a => a.type != ResourceAttendeeType));
        }

        public string GetResources(Office365AppointmentOptional optional)
        {
            return JoinAttendees(optional.Attendees.Where(a => a.type == ResourceAttendeeType));
        }

        private const string ResourceAttendeeType = "resource";

        private static string JoinAttendees(IEnumerable<Office365Attendee> attendees)
        {
            // Prefers the display name and falls back to the address; an attendee with neither
            // yields null, which string.Join renders as an empty entry, giving "A, , B".
            return string.Join(", ", attendees.Select(a => a.emailAddress?.name ?? a.emailAddress?.address));
        }

        private async Task EnsureAuthenticated(ExchangeCalendarTimeline timeline)
        {
            // Renews ahead of expiry: with ValidUntilUtc at 10:03 and the time now 10:00, 10:03 is
            // earlier than 10:05, so renewal runs.
            if (globCredentials.ValidUntilUtc < DateTime.UtcNow.Add(TimeSpan.FromMinutes(5)))
            {
                // With no serialized token cache, full authentication runs; otherwise a silent
                // refresh is tried.
                if (globCredentials.SerializedTokenCache == null)
                {
                    await this.authentication.AuthenticateAsync().ConfigureAwait(false);
                }
                else
                {
                    await this.authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(false);
                }
                // Without a timeline, renewed credentials are kept only in memory.
                if (timeline != null) SaveAuth(timeline);
            }
        }

        private void SaveAuth(ExchangeCalendarTimeline timeline)
        {
            globCredentials.SetTimelineOptions(timeline);

            // Saves synchronously, then copies back the returned timestamp so the local timeline
            // matches the stored one.
            var result = timelinesMessageClient.SaveTimeline(timeline, CancellationToken.None).Result;
            timeline.Timestamp = result.Timestamp;
        }
    }
}
