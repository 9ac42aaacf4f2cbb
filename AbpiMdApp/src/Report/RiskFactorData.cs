/*
 * A serializable protobuf contract with no data members, carrying only the change-notification
 * event and the method that raises it.
 */
using ProtoBuf;
using System;
using System.ComponentModel;

namespace AbpiMdApp.Report
{
	[Serializable]
	[ProtoContract]
	public class RiskFactorData : INotifyPropertyChanged
	{
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		public void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
	}
}
