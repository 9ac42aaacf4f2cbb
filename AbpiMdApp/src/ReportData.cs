/*
 * Serializable report record with a Guid id and an optional measurement time. Each setter raises
 * PropertyChanged. Binary serialization and protobuf tags 1 and 5 cover the two fields.
 */
using System;
using System.ComponentModel;

namespace AbpiMdApp.Report.Models
{
	#region Measurement Data Model

	[Serializable]
	[ProtoBuf.ProtoContract]
	public class ReportData : INotifyPropertyChanged
	{
		/// <summary>
		/// Each new instance gets a fresh Guid; deserialization or the Id setter can replace it.
		/// </summary>
		private Guid id = System.Guid.NewGuid();

		/// <summary>
		/// Excludes subscribers from binary serialization, so UI handlers are not written out with
		/// the data.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		[ProtoBuf.ProtoMember(1, IsRequired = false)]
		public Guid Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
				// Raised even when the value has not changed.
				NotifyPropertyChanged("Id");
			}
		}
		
		/// <summary>
		/// Null means no measurement time is recorded.
		/// </summary>
		private DateTime? timeOfMeasurement;
		[ProtoBuf.ProtoMember(5, IsRequired = false)]
		public DateTime? TimeOfMeasurement
		{
			get
			{
				return timeOfMeasurement;
			}
			set
			{
				timeOfMeasurement = value;
				NotifyPropertyChanged("TimeOfMeasurement");
			}
		}

		public void NotifyPropertyChanged(string property)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}
	}

	#endregion
}
