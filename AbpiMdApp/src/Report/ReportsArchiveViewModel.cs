/*
 * Holds the archived reports as a bindable collection: items added or removed notify through the
 * ObservableCollection itself, and only replacing the whole collection raises List.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using AbpiMdApp.Report.Interfaces;

namespace AbpiMdApp.Report
{
    /// <summary>
    /// The saved reports, newest first.
    /// </summary>
    public class ReportsArchiveViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ReportMetadataViewModel> list = new ObservableCollection<ReportMetadataViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<ReportMetadataViewModel> List
        {
            get => list;
            set { list = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(List))); }
        }
    }
}
