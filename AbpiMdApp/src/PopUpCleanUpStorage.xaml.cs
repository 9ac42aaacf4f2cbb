/*
 * Confirmation pop-up for clearing stored measurements. Delete removes every entry of the model's
 * MeasurementList from storage through DataSerializer, then empties the list and resets the filter
 * and synchronization text. Cancel changes no data. Both turn off the main window's ShowBackground
 * flag, announce it, and close the hosting window.
 */
using AbpiMdApp.Report;
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp
{
    /// <summary>
    /// Interaction logic for PopUpCleanUpStorage.xaml
    /// </summary>
    public partial class PopUpCleanUpStorage : UserControl
    {
        private MeasurementModel Model;

        public PopUpCleanUpStorage(MeasurementModel model)
        {
            Model = model;
            InitializeComponent();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Storage entries are removed while the list is enumerated, and the list is
                // cleared only after the loop, because clearing inside the foreach would break the
                // enumeration.
                foreach (MeasurementData measurement in Model.MeasurementList)
                {
                    DataSerializer.RemoveObject<MeasurementData>(measurement, measurement.Id, "", null);
                }
                ((MainWindow)Application.Current.MainWindow).ShowBackground = false;
                ((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("ShowBackground");
                Model.MeasurementList.Clear();
                Model.MeasurementListFilter = "";
                Model.LastSynchronizationTime = Localization.Get("NotSynchronized");
            });
            // Window.GetWindow needs this control to be hosted in a Window. The close runs after
            // the synchronous Dispatcher.Invoke has finished.
            Window.GetWindow(this).Close();
        }

        public void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ((MainWindow)Application.Current.MainWindow).ShowBackground = false;
                ((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("ShowBackground");
            });
            Window.GetWindow(this).Close();
        }
    }
}
