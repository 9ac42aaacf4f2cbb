/*
 * Holds a measurement description string for binding and exposes a PropertyChanged event that is
 * raised only when NotifyPropertyChanged is called; setting the description does not raise it.
 */
using System.ComponentModel;

namespace AbpiMdApp.Report.Components
{
    public class MeasurementCommentViewModel : INotifyPropertyChanged
    {

        public string MeasurementDescription { get; set; }

        public MeasurementCommentViewModel()
        {
            
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }

}
