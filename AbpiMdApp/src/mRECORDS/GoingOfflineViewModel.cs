/*
 * Holds what is typed on the offline page and recomputes OfflineCodeValid through
 * mValidator.Validate from the current user name and code on each read.
 */
using System.ComponentModel;
using ElveNo;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// Working offline: valid only with the offline code issued for the user name.
    /// </summary>
    public class GoingOfflineViewModel : INotifyPropertyChanged
    {
        private string userName;
        private string offlineCode;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UserName
        {
            get => userName;
            // Both setters also raise OfflineCodeValid, because it depends on both fields and is
            // never stored.
            set { userName = value; NotifyPropertyChanged(nameof(UserName)); NotifyPropertyChanged(nameof(OfflineCodeValid)); }
        }

        public string OfflineCode
        {
            get => offlineCode;
            set { offlineCode = value; NotifyPropertyChanged(nameof(OfflineCode)); NotifyPropertyChanged(nameof(OfflineCodeValid)); }
        }

        public bool OfflineCodeValid => mValidator.Validate(UserName, OfflineCode);

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
