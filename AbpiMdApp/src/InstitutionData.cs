/*
 * Holds the institution's title, addresses, contact details and logo path as a bindable object
 * stored with protobuf-net. Each setter stores the value and then raises PropertyChanged with the
 * property's name, so bound views refresh; it raises the event even when the value is unchanged.
 */
using System.ComponentModel;
using ProtoBuf;

namespace AbpiMdApp
{
    /// <summary>
    /// The institution printed on documents and reports.
    /// </summary>
    [ProtoContract]
    public class InstitutionData : INotifyPropertyChanged
    {
        private string title;
        private string address1;
        private string address2;
        private string address3;
        private string email;
        private string web;
        private string phone;
        private string fax;
        /// <summary>
        /// Holds the path text only; no image is loaded here.
        /// </summary>
        private string logo;

        /// <summary>
        /// Null while nobody subscribes, which is why NotifyPropertyChanged uses ?.Invoke.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Members 1 to 9 identify the fields in stored data; renumbering one would load old data
        /// into the wrong property.
        /// </summary>
        [ProtoMember(1)]
        public string Title
        {
            get { return title; }
            set { title = value; NotifyPropertyChanged(nameof(Title)); }
        }

        [ProtoMember(2)]
        public string Address1
        {
            get { return address1; }
            set { address1 = value; NotifyPropertyChanged(nameof(Address1)); }
        }

        [ProtoMember(3)]
        public string Address2
        {
            get { return address2; }
            set { address2 = value; NotifyPropertyChanged(nameof(Address2)); }
        }

        [ProtoMember(4)]
        public string Address3
        {
            get { return address3; }
            set { address3 = value; NotifyPropertyChanged(nameof(Address3)); }
        }

        [ProtoMember(5)]
        public string Email
        {
            get { return email; }
            set { email = value; NotifyPropertyChanged(nameof(Email)); }
        }

        [ProtoMember(6)]
        public string Web
        {
            get { return web; }
            set { web = value; NotifyPropertyChanged(nameof(Web)); }
        }

        [ProtoMember(7)]
        public string Phone
        {
            get { return phone; }
            set { phone = value; NotifyPropertyChanged(nameof(Phone)); }
        }

        [ProtoMember(8)]
        public string Fax
        {
            get { return fax; }
            set { fax = value; NotifyPropertyChanged(nameof(Fax)); }
        }

        /// <summary>
        /// Path of the logo image.
        /// </summary>
        [ProtoMember(9)]
        public string Logo
        {
            get { return logo; }
            set { logo = value; NotifyPropertyChanged(nameof(Logo)); }
        }

        /// <summary>
        /// Public, so code outside the setters can also raise the event for any property name.
        /// </summary>
        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
