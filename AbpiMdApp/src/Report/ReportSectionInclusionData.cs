/*
 * Three flags choose whether company data, patient data and the scale appear in a report.
 * protobuf-net stores them as fields 1 to 3, and each setter raises a change notification.
 */
using System.ComponentModel;
using ProtoBuf;
using System;

namespace AbpiMdApp.Report
{
	[Serializable]
	[ProtoContract]
	public class ReportSectionInclusionData : INotifyPropertyChanged
	{
		private bool companyData;
		private bool patientData;
		private bool scale;

		/// <summary>
		/// The field numbers fix the stored format, so changing them stops earlier saved data from
		/// mapping back to these properties.
		/// </summary>
		[ProtoMember(1, IsRequired = false)]
		public bool CompanyData
		{
			get
			{
				return companyData;
			}
			set
			{
				companyData = value;
				NotifyPropertyChanged("CompanyData");
			}
		}

		[ProtoMember(2, IsRequired = false)]
		public bool PatientData
		{
			get
			{
				return patientData;
			}
			set
			{
				patientData = value;
				NotifyPropertyChanged("PatientData");
			}
		}

		[ProtoMember(3, IsRequired = false)]
		public bool Scale
		{
			get
			{
				return scale;
			}
			set
			{
				scale = value;
				NotifyPropertyChanged("Scale");
			}
		}

		/// <summary>
		/// The event is excluded from serialization so subscribers are not written out.
		/// </summary>
		[field: NonSerialized]		public event PropertyChangedEventHandler PropertyChanged;
		public void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
