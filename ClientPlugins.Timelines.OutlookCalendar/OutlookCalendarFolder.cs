namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// Class representing a single calendar in Microsoft Outlook
    /// </summary>
    public class OutlookCalendarFolder
    {
        public string Name { get; set; }

        public string Id { get; set; }
    }
}
