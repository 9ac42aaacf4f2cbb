using System;
using System.ComponentModel;

namespace AbpiMdApp.mRECORDS
{
    /// <summary>
    /// The registration page: its step, and the cloud's web registration it leads to.
    /// </summary>
    public class RegistrationViewModel : INotifyPropertyChanged
    {
        private int selectedIndex;

        public event PropertyChangedEventHandler PropertyChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set { selectedIndex = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedIndex))); }
        }

        public Uri RegistrationUrl => new Uri(new Uri(mRECORDSLoginViewModel.ServerUrl), "register");
    }
}
