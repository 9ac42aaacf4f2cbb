/*
 * A history-list entry control that turns clicks on its delete, export, details and PWV parts into
 * four public events. Each handler passes the original sender and event args through unchanged, so
 * a host can tell which element raised the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AbpiMdApp
{
    /// <summary>
    /// Interaction logic for ABIMeasurementHistoryEntry.xaml
    /// </summary>
    public partial class ABIMeasurementHistoryEntry : UserControl
    {
        public ABIMeasurementHistoryEntry()
        {
            this.InitializeComponent();
        }

        public event RoutedEventHandler MeasurementDeleteClick;

        public event RoutedEventHandler MeasurementExportClick;

        public event RoutedEventHandler CalculatePWVClick;

        public event RoutedEventHandler MeasurementDetailsClick;

        /// <summary>
        /// Raised from a mouse-button handler, so listeners receive MouseButtonEventArgs typed as
        /// RoutedEventArgs.
        /// </summary>
        private void Delete_Click(object sender, MouseButtonEventArgs e)
        {
            this.MeasurementDeleteClick?.Invoke(sender, e);
        }

        private void Export_Click(object sender, MouseButtonEventArgs e)
        {
            this.MeasurementExportClick?.Invoke(sender, e);
        }

        private void Details_Click(object sender, MouseButtonEventArgs e)
        {
            this.MeasurementDetailsClick?.Invoke(sender, e);
        }

        /// <summary>
        /// Unlike the other three handlers this one takes plain RoutedEventArgs, so it can be wired
        /// to a button Click rather than to a mouse-button event.
        /// </summary>
        private void CalculatePWV_Click(object sender, RoutedEventArgs e)
        {
            this.CalculatePWVClick?.Invoke(sender, e);
        }
    }
}
