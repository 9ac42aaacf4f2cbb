/*
 * Code-behind for the report editing control, which uses itself as DataContext and exposes the
 * report view model through the Model dependency property. Button handlers open dialogs that work
 * on that model: choosing archived measurements with rollback on cancel, selecting a patient, and
 * running the PWV calculation on the dominant arm measurement. While the PWV dialog is open,
 * changes to the measurement's PWV data or patient are saved through DataSerializer, and those
 * subscriptions are disposed on both exit paths after they are created.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Xml.Serialization;
using Path = System.IO.Path;
using WinForms = System.Windows.Forms;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;


using System.Collections.Concurrent;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Globalization;
using AbpiMdApp.Report.Models;
using AbpiMdApp.Report.Interfaces;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using AbpiMdApp.Report;
using AbpiMdApp.Settings;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// Interaction logic for ReportUserInterface.xaml
    /// </summary>
    public partial class ReportUserInterface : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Binds two-way by default, so a binding on Model in XAML pushes a replaced view model
        /// back to its source.
        /// </summary>
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(ReportMetadataViewModel), typeof(ReportUserInterface), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        public ReportMetadataViewModel Model
        {
            get
            {
                return GetValue(ModelProperty) as ReportMetadataViewModel;
            }

            set
            {
                SetValue(ModelProperty, value);
                // WPF bindings call SetValue directly, so this PropertyChanged event fires only
                // for assignments made in code through this setter.
                NotifyPropertyChanged(nameof(Model));                
            }
        }

        public static DependencyProperty mCurrentCultureProperty = DependencyProperty.Register("mCurrentCulture", typeof(System.Globalization.CultureInfo), typeof(ReportUserInterface), new UIPropertyMetadata(null));
        
        public CultureInfo mCurrentCulture { get => (CultureInfo)GetValue(mCurrentCultureProperty); set => SetValue(mCurrentCultureProperty, value); }

        public ReportUserInterface()
        {
            Model = new ReportMetadataViewModel();
            // A null property name asks bound views to re-read every property of the model, so any
            // settings change refreshes the whole report.
            GlobalAppSettings.PropertyChanged += (s, e) => Model?.NotifyPropertyChanged((string)null);
            // Set before InitializeComponent so that bindings created while the markup loads
            // resolve against this control.
            DataContext = this;           
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string property)
        {


            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        private void ChooseFromArchive_Click(object sender, RoutedEventArgs e)
        {
            Dialogs.MeasurementSelectionDialog measurementSelectionDialog = new Dialogs.MeasurementSelectionDialog();
            // The dialog edits Model.MeasurementList in place, so a cloned copy is kept to put
            // back if the user does not save.
            var oldList = new ReportMeasurementDataSelectionViewModel(Model.MeasurementList.List.Clone());
            measurementSelectionDialog.DataContext = Model.MeasurementList;
            measurementSelectionDialog.mCurrentCulture = mCurrentCulture;
            measurementSelectionDialog.ShowDialog();
            if (measurementSelectionDialog.Saved)
            {
                // After saving, the left and right entries picked in the list become the model's
                // arm measurements.
                var leftMeasurement  = Model.MeasurementList.GetLeftMeasurement();
                var rightMeasurement = Model.MeasurementList.GetRightMeasurement();
                Model.SetMeasurements(leftArmMeasurement: leftMeasurement, rightArmMeasurement: rightMeasurement);

            }
            else
            {
                Model.MeasurementList = oldList;
            }
        }

        private void CalculatePWV_Click(object sender, RoutedEventArgs e)
        {
            // Stops before touching any data when the PWV_USB lock check fails.
            if (!Locks.CheckCredentials(Locks.LockType.PWV_USB, null))
            {
                MessageBox.Show(Localization.Get("PWVUsbRequired"));
                return;
            }

            ReportMeasurementData data = Model.DominantArmMeasurement;
            

            // Copies the report's patient identity onto the measurement so the saved record
            // carries it.
            data.Patient.FirstName   = Model.Patient.FirstName;
            data.Patient.LastName    = Model.Patient.LastName;
            data.Patient.DateOfBirth = Model.Patient.DateOfBirth;

            // Saved once up front, then again by the subscriptions below on each property change
            // raised by PWVData or Patient while the dialog is open.
            DataSerializer.SaveObject(data, data.Id);



            var pwvSubscription = Observable
                .FromEventPattern<PropertyChangedEventArgs>(data.PWVData, nameof(data.PWVData.PropertyChanged))
                .SubscribeOnDispatcher()
                .Subscribe(f =>
                {
                    DataSerializer.SaveObject(data, data.Id);
                });

            var patientSubscription = Observable
                .FromEventPattern<PropertyChangedEventArgs>(data.Patient, nameof(data.Patient.PropertyChanged))
                .SubscribeOnDispatcher()
                .Subscribe(f =>
                {
                    DataSerializer.SaveObject(data, data.Id);
                });



            var unableToCalculateMessage = string.Empty; 

            if (!data.CanCalculatePWV)
            {
                // The extra sentence is added only when both values are under 0.9; for example,
                // 0.85 and 0.7 add it, while 0.85 and 0.95 show only the localized message.
                if(data.LeftAbpi < 0.9 && data.RightAbpi < 0.9)
                {
                    unableToCalculateMessage = Environment.NewLine + $"As both ABI values are lower than 0.9 or missing, a dependable result PWV value cannot be calculated.";
                }

                MessageBox.Show(Localization.Get("PWVInsufficientData") + unableToCalculateMessage);
                // Both subscriptions are disposed here and again after the dialog, so later edits
                // to the measurement are no longer saved automatically.
                pwvSubscription.Dispose();
                patientSubscription.Dispose();
                return;
            }

            var pwvDialog = new Dialogs.PWVDialog(data);
            pwvDialog.ShowDialog();
            if (pwvDialog.DialogResult == true)
            {
                // Reads PWVValue.Value and baPWVValue.Value, so both are expected to hold values
                // whenever the dialog returns true.
                MessageBox.Show(Localization.Get("PWVCalculationSuccessful") + " " + Environment.NewLine + Environment.NewLine + Localization.Get("PWVEstimatedcfPWV") + " is " +  data.PWVData.PWVValue.Value.ToString("N2") + ". " + Environment.NewLine + Localization.Get("PWVbaPWV") + " is " + data.PWVData.baPWVValue.Value.ToString("N2")  + ".");
            }

            pwvSubscription.Dispose();
            patientSubscription.Dispose();

            
        }

        private void SelectPatient_Click(object sender, RoutedEventArgs e)
        {
            var patientSelectionDialog = new Dialogs.PatientSelectionDialog(Model);
            patientSelectionDialog.mCurrentCulture = mCurrentCulture;
            patientSelectionDialog.ShowDialog();
            // The patient is replaced only when the dialog reports Saved; closing it any other way
            // leaves the current selection.
            if (patientSelectionDialog.Saved)
            {
                Model.SelectedPatient = patientSelectionDialog.SelectedPatient;
            }
        }
    }
}
