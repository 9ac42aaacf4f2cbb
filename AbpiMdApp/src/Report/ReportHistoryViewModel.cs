/*
 * Tracks the list of reports, the selected report and which of three screens is active. Each
 * property raises a change notification so views can switch between history, details and preview.
 */
using System.ComponentModel;
using System.Linq;
using AbpiMdApp.Report.Models;
using System;
using System.Collections.ObjectModel;

namespace AbpiMdApp.Report
{
	public class ReportHistoryViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// CurrentView starts as History, the enum's default value.
		/// </summary>
		public enum ReportsView
		{
			History,
			Details,
			Preview,
		}

		private ReportsView currentView;

		private ReportData currentReport;

		private ObservableCollection<ReportData> reports = new ObservableCollection<ReportData>();

		public ObservableCollection<ReportData> Reports
		{
			get
			{
				return reports;
			}
			set
			{
				reports = value;
				NotifyPropertyChanged("Reports");
			}
		}

		public ReportsView CurrentView
		{
			get
			{
				return currentView;
			}
			set
			{
				currentView = value;
				NotifyPropertyChanged("CurrentView");
			}
		}

		public ReportData CurrentReport
		{
			get
			{
				return currentReport;
			}
			set
			{
				currentReport = value;
				NotifyPropertyChanged("CurrentReport");
			}
		}

		public ReportHistoryViewModel()
		{
			// Reports is still the empty collection from its field initializer here, so
			// CurrentReport always starts as a new, empty ReportData.
			CurrentReport = Reports.Any() ? Reports.First() : new ReportData();
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		public void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
