/*
 * Confirmation popup for deleting one measurement. On Delete it removes the entry from both
 * main-window lists, removes the stored copy through DataSerializer, refreshes the bindings and
 * hides the dimmed background. Cancel only hides the background. Both then close the hosting
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AbpiMdApp
{
	/// <summary>
	/// Interaction logic for PopUpDeleteMeasurement.xaml
	/// </summary>
	public partial class PopUpDeleteMeasurement : UserControl
	{
		/// <summary>
		/// Object passed to DataSerializer; its Id selects the stored record to remove.
		/// </summary>
		private MeasurementData measurementData { get; set; }
		/// <summary>
		/// Instance removed from the in-memory lists; it can differ from measurementData, so each
		/// list removal uses this reference.
		/// </summary>
		private MeasurementData dataContext { get; set; }

		/// <summary>
		/// Leaves both references null; Delete_Click relies on them being set.
		/// </summary>
		public PopUpDeleteMeasurement()
		{
			InitializeComponent();
		}
		public PopUpDeleteMeasurement(MeasurementData measurementData, MeasurementData dataContext)
		{
			this.measurementData = measurementData;
			this.dataContext = dataContext;
			
			InitializeComponent();
		}

		/// <summary>
		/// When the last measurement is removed, the sync label resets to the NotSynchronized text.
		/// </summary>
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				((MainWindow)Application.Current.MainWindow).Model.MeasurementList.Remove(dataContext);
				if (!((MainWindow)Application.Current.MainWindow).Model.MeasurementList.Any())
				{
					((MainWindow)Application.Current.MainWindow).Model.LastSynchronizationTime = Localization.Get("NotSynchronized");
				}
				((MainWindow)Application.Current.MainWindow).Model.FilteredMeasurementList.Remove(dataContext);
				// Called with an empty string where the report popup passes a username.
				DataSerializer.RemoveObject(measurementData, measurementData.Id, "", null);
				((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("FilteredMeasurementList");
				((MainWindow)Application.Current.MainWindow).ShowBackground = false;
				((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("ShowBackground");						
			}));
			// Dispatcher.Invoke is synchronous, so all updates are done before the window closes.
			Window.GetWindow(this).Close();
		}
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				((MainWindow)Application.Current.MainWindow).ShowBackground = false;
				((MainWindow)Application.Current.MainWindow).NotifyPropertyChanged("ShowBackground");
			}));
			Window.GetWindow(this).Close();
		}

	}
}
