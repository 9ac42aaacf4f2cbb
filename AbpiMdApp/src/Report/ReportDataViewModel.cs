/*
 * Wraps one ReportData record for binding and saves it through DataSerializer, keyed by the
 * record's Id.
 */
using AbpiMdApp.Report.Models;
using System;
using System.ComponentModel;

namespace AbpiMdApp.Report
{
	public class ReportDataViewModel : INotifyPropertyChanged
	{
		private ReportData reportData;
		public ReportData ReportData
		{
			get
			{
				return reportData;
			}
			set
			{
				reportData = value;
				NotifyPropertyChanged("ReportData");
			}
		}

		public ReportDataViewModel(ReportData data)
		{
			this.ReportData = data;
		}

		public void SaveData()
		{
			// ReportData must be set, because its Id is read before the save call.
			DataSerializer.SaveObject(this.ReportData, this.ReportData.Id, string.Empty, null);
		}

		/// <summary>
		/// Keeps subscribers out of serialization of this object.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		public void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
