namespace ClientPlugins.Timelines.GoogleCalendar
{
    public static class GoogleCalendarPluginInfo
    {
        public const string PluginId = "ClientPlugins.Timelines.GoogleCalendar";
    }
}
