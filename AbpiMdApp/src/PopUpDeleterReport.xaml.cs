/*
 * Confirmation popup for deleting one archived report. Delete removes the entry from the main
 * window's ReportsArchive list, removes the stored report through DataSerializer under the
 * supplied username, and then raises change notifications. Cancel only hides the dimmed
 * background. Both handlers finish by closing the window that hosts this control.
 */
using AbpiMdApp.Report.Interfaces;
using ElveNo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace AbpiMdApp
{
    /// <summary>
    /// Interaction logic for PopUpDeleterReport.xaml
    /// </summary>
    public partial class PopUpDeleterReport : UserControl
    {
        public AbpiMdApp.Report.Interfaces.ReportMetadataViewModel _model { get; set; }
        /// <summary>
        /// Provides ReportId for the stored-record removal.
        /// </summary>
        private ReportMetadataViewModel _reportData { get; set; }
        /// <summary>
        /// Instance removed from the archive list; it may be a different object from _reportData.
        /// </summary>
        private ReportMetadataViewModel _dataContext { get; set; }
        /// <summary>
        /// Passed to DataSerializer.RemoveObject together with the report id.
        /// </summary>
        private string _username { get; set; }

        /// <summary>
        /// No parameterless constructor exists, so the popup always receives the report, the list
        /// entry and a username.
        /// </summary>
        public PopUpDeleterReport(ReportMetadataViewModel reportData, ReportMetadataViewModel dataContext, string username)
        {
            _reportData = reportData;
            _dataContext = dataContext;
            _username = username;

            InitializeComponent();
        }

        /// <summary>
        /// The archive list is changed before the stored copy is removed, and the "ReportsArchive"
        /// notification makes bindings re-read the list.
        /// </summary>
        public void Delete_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ((MainWindow)Application.Current.MainWindow).ReportsArchive.List.Remove(_dataContext);

                DataSerializer.RemoveObject(_reportData, _reportData.ReportId, _username, null);

                ((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("ReportsArchive");
                ((MainWindow)Application.Current.MainWindow).ShowBackground = false;
                ((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("ShowBackground");
            }));
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Leaves the list and the stored report untouched.
        /// </summary>
        public void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ((MainWindow)Application.Current.MainWindow).ShowBackground = false;
                ((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("ShowBackground");
            }));
            Window.GetWindow(this).Close();
        }
        private void Instance_MissingKeyEvent(object sender, WPFLocalizeExtension.Engine.MissingKeyEventArgs e)
        {
           
        }
    }
}
