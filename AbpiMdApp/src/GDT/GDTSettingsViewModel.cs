using System.ComponentModel;
using ProtoBuf;

namespace AbpiMdApp.GDT
{
    /// <summary>
    /// The GDT exchange settings: whether it is on, the request file the practice software writes and the result file
    /// the program writes.
    /// </summary>
    [ProtoContract]
    public class GDTSettingsViewModel : INotifyPropertyChanged
    {
        private bool gdtEnabled;
        private string inputFilePath;
        private string outputFilePath;

        public event PropertyChangedEventHandler PropertyChanged;

        [ProtoMember(1)]
        public bool GDTEnabled
        {
            get { return gdtEnabled; }
            set { gdtEnabled = value; NotifyPropertyChanged(nameof(GDTEnabled)); }
        }

        [ProtoMember(2)]
        public string InputFilePath
        {
            get { return inputFilePath; }
            set { inputFilePath = value; NotifyPropertyChanged(nameof(InputFilePath)); }
        }

        [ProtoMember(3)]
        public string OutputFilePath
        {
            get { return outputFilePath; }
            set { outputFilePath = value; NotifyPropertyChanged(nameof(OutputFilePath)); }
        }

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
