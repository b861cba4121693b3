namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public partial class ExchangeCalendarActivityFetcher
    {
        /// <summary>The shared sign-in, or null while it holds no access token.</summary>
        private Office365Credentials GetExchangeService()
        {
            return credentials.AccessToken != null ? credentials : null;
        }
    }
}
