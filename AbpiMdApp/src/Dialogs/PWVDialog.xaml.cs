/*
 * Collects the patient's height, passes it to the measurement's PWV calculation, and closes with a
 * true DialogResult only when the measurement then holds both PWVValue and baPWVValue. Bad input,
 * failed calculations and missing results are reported in localized message boxes and leave the
 * dialog open, so the height can be corrected and tried again.
 */
using System;
using System.Globalization;
using System.Windows;

namespace AbpiMdApp.Dialogs
{
    /// <summary>
    /// Asks for the patient's height and computes the measurement's PWV; DialogResult is true when both values exist.
    /// </summary>
    public partial class PWVDialog : Window
    {
        /// <summary>
        /// The calculation writes into this object, and the result check after it reads this
        /// object's PWVData.
        /// </summary>
        private readonly MeasurementData data;

        public PWVDialog(MeasurementData data)
        {
            this.data = data;
            InitializeComponent();
            // Uses the same culture that Calculate_Click parses with, so a stored height reads
            // back unchanged; a null height leaves the box empty.
            HeightBox.Text = data.Patient.Height?.ToString(CultureInfo.CurrentCulture);
        }

        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            // Text that does not parse, such as "abc", and heights of zero or less, such as "0",
            // stop here before any calculation.
            if (!double.TryParse(HeightBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double height) || height <= 0)
            {
                MessageBox.Show(Localization.Get("PWVEnterRequiredValues"));
                return;
            }
            // Each failure path returns without setting DialogResult, which keeps the window open.
            try
            {
                data.CalculatePWV(height);
            }
            catch (FENLENEX.Exceptions.LeftRightLegDifferenceTooGreatException)
            {
                MessageBox.Show(Localization.Get("PWVLeftRightDistanceTooGreat"));
                return;
            }
            catch (Exception ex)
            {
                App.Log.Warn("PWV calculation failed.", ex);
                MessageBox.Show(Localization.Get("PWVDataAnomaliesError"));
                return;
            }
            if (data.PWVData.PWVValue.HasValue && data.PWVData.baPWVValue.HasValue)
            {
                // Setting DialogResult on a modal window closes it; if either value is missing,
                // the window stays open.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(Localization.Get("PWVInsufficientData"));
            }
        }
    }
}
