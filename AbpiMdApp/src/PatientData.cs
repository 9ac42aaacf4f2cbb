/*
 * Holds the patient's name, addresses, id number, birth date, gender and height for binding and
 * storage. Each setter stores the value and raises PropertyChanged with its name; the
 * [Serializable] attribute and protobuf-net members 1 to 9 both let it be saved.
 */
using System;
using System.ComponentModel;
using AbpiMdApp.Measurement;
using ProtoBuf;

namespace AbpiMdApp
{
    /// <summary>
    /// The person a measurement belongs to.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class PatientData : INotifyPropertyChanged
    {
        private string firstName;
        private string lastName;
        private string address1;
        private string address2;
        private string address3;
        private string idNumber;
        /// <summary>
        /// Nullable, so a patient can be stored without a birth date, and likewise without a
        /// height.
        /// </summary>
        private DateTime? dateOfBirth;
        private Gender gender;
        private double? height;

        /// <summary>
        /// The field: target puts NonSerialized on the event's backing field, so subscribers are
        /// not written out with the patient by binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The ProtoMember numbers identify the values in stored data and must stay fixed for old
        /// data to load into the same properties.
        /// </summary>
        [ProtoMember(1)]
        public string FirstName
        {
            get { return firstName; }
            // Raises PropertyChanged on every assignment, even when the value is the same.
            set { firstName = value; NotifyPropertyChanged(nameof(FirstName)); }
        }

        [ProtoMember(2)]
        public string LastName
        {
            get { return lastName; }
            set { lastName = value; NotifyPropertyChanged(nameof(LastName)); }
        }

        [ProtoMember(3)]
        public string Address1
        {
            get { return address1; }
            set { address1 = value; NotifyPropertyChanged(nameof(Address1)); }
        }

        [ProtoMember(4)]
        public string Address2
        {
            get { return address2; }
            set { address2 = value; NotifyPropertyChanged(nameof(Address2)); }
        }

        [ProtoMember(5)]
        public string Address3
        {
            get { return address3; }
            set { address3 = value; NotifyPropertyChanged(nameof(Address3)); }
        }

        [ProtoMember(6)]
        public string IdNumber
        {
            get { return idNumber; }
            set { idNumber = value; NotifyPropertyChanged(nameof(IdNumber)); }
        }

        [ProtoMember(7)]
        public DateTime? DateOfBirth
        {
            get { return dateOfBirth; }
            set { dateOfBirth = value; NotifyPropertyChanged(nameof(DateOfBirth)); }
        }

        [ProtoMember(8)]
        public Gender Gender
        {
            get { return gender; }
            set { gender = value; NotifyPropertyChanged(nameof(Gender)); }
        }

        [ProtoMember(9)]
        public double? Height
        {
            get { return height; }
            set { height = value; NotifyPropertyChanged(nameof(Height)); }
        }

        /// <summary>
        /// The document this patient is shown in.
        /// </summary>
        public object Parent { get; set; }

        /// <summary>
        /// Raises the event with the given name and does nothing while there are no subscribers.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
