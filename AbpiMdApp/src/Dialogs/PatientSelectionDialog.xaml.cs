/*
 * Offers each distinct patient among the report's measurements and returns the chosen one in
 * SelectedPatient, with Saved telling the caller whether a choice was made.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using AbpiMdApp.Report.Interfaces;

namespace AbpiMdApp.Dialogs
{
    /// <summary>
    /// Chooses the report's patient among the patients of the report's measurements.
    /// </summary>
    public partial class PatientSelectionDialog : Window
    {
        public PatientSelectionDialog(ReportMetadataViewModel model)
        {
            InitializeComponent();
            // Patients count as one when first name, last name and birth date all match, and the
            // first measurement's patient stands for the group; three measurements of one patient
            // give a single entry.
            PatientList.ItemsSource = model.MeasurementList.List.Select(m => m.Patient)
                .GroupBy(p => new { p.FirstName, p.LastName, p.DateOfBirth }).Select(g => g.First()).ToList();
            PatientList.SelectedItem = model.Patient;
        }

        public CultureInfo mCurrentCulture { get; set; }

        public bool Saved { get; set; }

        public PatientData SelectedPatient { get; set; }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SelectedPatient = PatientList.SelectedItem as PatientData;
            // Closing with nothing selected leaves Saved false.
            Saved = SelectedPatient != null;
            Close();
        }
    }
}
