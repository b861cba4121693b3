/*
 * Holds one set of Office 365 credentials: access token, UTC expiry, user name, and serialized
 * token cache with its format name. It copies them from MSAL authentication results and to and
 * from an ExchangeCalendarTimeline's stored options. The timeline keeps the expiry as an ISO 8601
 * string and the cache as an int array, so the two timeline methods convert in opposite
 * directions.
 */
using System;
using Microsoft.Identity.Client;
using System.Linq;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365Credentials
    {
        public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
        {
            this.ValidUntilUtc = validUntilUtc;
            this.AccessToken = accessToken;
            this.Email = email;
            this.SerializedTokenCache = serializedTokenCache;
        }

        public Office365Credentials()
        {
        }

        public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
        {
            // Converts to offset zero; for example, 10:00 +02:00 becomes 08:00 +00:00.
            this.ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
            this.AccessToken = authResult.AccessToken;
            this.Email = authResult.Account.Username;
            this.SerializedTokenCache = serializedTokenCache;
            this.SerializedTokenCacheFormat = serializedTokenCacheFormat;
        }

        public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            try
            {
                this.ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
            }
            catch (FormatException)
            {
                // An unparsable stored expiry becomes the earliest possible value instead of
                // failing the load.
                this.ValidUntilUtc = DateTimeOffset.MinValue;
            }
            this.AccessToken = timeline.AccessToken;
            // Each int is cast back to a byte; SetTimelineOptions writes only values from 0 to
            // 255, so a stored 200 comes back as byte 200.
            this.SerializedTokenCache = timeline.SerializedTokenCache.Select(a => (byte)a).ToArray();
            this.SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
        }

        public void SetTimelineOptions(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = this.AccessToken;
            timeline.ValidUntilUtc = this.ValidUntilUtc.FormatIso8601();
            // Widened to one int per byte; SetGlobalCredentialsFromTimelineOptions reverses this
            // conversion.
            timeline.SerializedTokenCache = this.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = this.SerializedTokenCacheFormat;
        }

        internal DateTimeOffset ValidUntilUtc { get; private set; }
        internal string AccessToken { get; private set; }
        internal string Email { get; private set; }
        internal byte[] SerializedTokenCache { get; private set; }
        internal string SerializedTokenCacheFormat { get; private set; }
    }
}
