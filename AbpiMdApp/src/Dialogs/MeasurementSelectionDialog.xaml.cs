using System.Globalization;
using System.Windows;

namespace AbpiMdApp.Dialogs
{
    /// <summary>
    /// Flags, in the report's measurement list (the DataContext), the measurements of the left and the right arm.
    /// </summary>
    public partial class MeasurementSelectionDialog : Window
    {
        public MeasurementSelectionDialog()
        {
            InitializeComponent();
        }

        public CultureInfo mCurrentCulture { get; set; }

        public bool Saved { get; set; }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Saved = true;
            Close();
        }
    }
}
