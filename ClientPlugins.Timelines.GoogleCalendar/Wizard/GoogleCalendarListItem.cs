using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool isChecked;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public string Summary { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public SolidColorBrush BackgroundColor { get; set; }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
