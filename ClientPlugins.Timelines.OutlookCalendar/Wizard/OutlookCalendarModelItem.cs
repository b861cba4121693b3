/*
 * Pairs one calendar folder with a check state for the wizard's list. It raises PropertyChanged
 * only when a value really changes, so bound views refresh without spurious events.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool isChecked;
        
        public bool IsChecked
        {
            get => this.isChecked;
            set
            {
                if (this.isChecked == value) return;
                this.isChecked = value;
                this.OnPropertyChanged(nameof(this.IsChecked));
            }
        }

        private OutlookCalendarFolder outlookCalendarFolder;
        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => this.outlookCalendarFolder;
            set
            {
                // Compares references, so a different folder object with equal contents still
                // counts as a change.
                if (ReferenceEquals(this.outlookCalendarFolder, value)) return;
                this.outlookCalendarFolder = value;
                this.OnPropertyChanged(nameof(this.OutlookCalendarFolder));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty handler, so OnPropertyChanged can invoke the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate {};
    }
}
