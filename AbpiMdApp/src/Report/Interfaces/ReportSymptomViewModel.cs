/*
 * Wraps one symptom record for binding: a name, eight left/right flags for buttocks, thigh, calf
 * and foot, and an undefined flag with a reason. Each setter stores its field and reports its own
 * name plus Model, and every setter except Name also reports IsSelected, so views bound to those
 * derived properties refresh. The Symptom-taking constructor copies a model in, and Model builds a
 * fresh Symptom going back out, so the class adapts between the data model and the UI in both
 * directions. Protobuf-net attributes make the stored fields serializable under fixed tags.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using static AbpiMdApp.Report.Models.SymptomsModel;

namespace AbpiMdApp.Report.Interfaces
{
    [Serializable]
    [ProtoContract]
    public class ReportSymptomViewModel : PropertyChangedTemplate
    {
        private string name;
        private bool buttocks_Left;
        private bool buttocks_Right;
        private bool thigh_Left;
        private bool thigh_Right;
        private bool calf_Left;
        private bool calf_Right;
        private bool foot_Left;
        private bool foot_Right;
        private bool isUndefined;
        private string undefinedReason;

        /// <summary>
        /// Tags 1 to 11 identify fields in data that has already been serialized, so renumbering or
        /// reusing them changes how existing data is read.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public string Name { get => name; set { name = value; NotifyPropertyChanged(new List<string>() { nameof(Name), nameof(Model) }); } }
        [ProtoMember(2, IsRequired = false)]
        public bool Buttocks_Left { get => buttocks_Left; set { buttocks_Left = value; NotifyPropertyChanged(new List<string>() { nameof(Buttocks_Left), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(3, IsRequired = false)]
        public bool Buttocks_Right { get => buttocks_Right; set { buttocks_Right = value; NotifyPropertyChanged(new List<string>() { nameof(Buttocks_Right), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(4, IsRequired = false)]
        public bool Thigh_Left { get => thigh_Left; set { thigh_Left = value; NotifyPropertyChanged(new List<string>() { nameof(Thigh_Left), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(5, IsRequired = false)]
        public bool Thigh_Right { get => thigh_Right; set { thigh_Right = value; NotifyPropertyChanged(new List<string>() { nameof(Thigh_Right), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(6, IsRequired = false)]
        public bool Calf_Left { get => calf_Left; set { calf_Left = value; NotifyPropertyChanged(new List<string>() { nameof(Calf_Left), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(7, IsRequired = false)]
        public bool Calf_Right { get => calf_Right; set { calf_Right = value; NotifyPropertyChanged(new List<string>() { nameof(Calf_Right), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(8, IsRequired = false)]
        public bool Foot_Left { get => foot_Left; set { foot_Left = value; NotifyPropertyChanged(new List<string>() { nameof(Foot_Left), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(9, IsRequired = false)]
        public bool Foot_Right { get => foot_Right; set { foot_Right = value; NotifyPropertyChanged(new List<string>() { nameof(Foot_Right), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(10, IsRequired = false)]
        public bool IsUndefined { get => isUndefined; set { isUndefined = value; NotifyPropertyChanged(new List<string>() { nameof(IsUndefined), nameof(IsSelected), nameof(Model) }); } }
        [ProtoMember(11, IsRequired = false)]
        public string UndefinedReason { get => undefinedReason; set { undefinedReason = value; NotifyPropertyChanged(new List<string>() { nameof(UndefinedReason), nameof(IsSelected), nameof(Model) }); } }
        /// <summary>
        /// True when at least one of the eight body-side flags is set; for example, only Calf_Right
        /// true gives true. IsUndefined and UndefinedReason do not enter the result, and this
        /// property is not serialized.
        /// </summary>
        public bool IsSelected { get { return (!(!Buttocks_Left && !Buttocks_Right && !Thigh_Left && !Thigh_Right && !Calf_Left && !Calf_Right && !Foot_Left && !Foot_Right)); } }

        /// <summary>
        /// Copies Name and the eight flags through the setters, so each assignment raises
        /// notifications; IsUndefined and UndefinedReason keep their defaults.
        /// </summary>
        public ReportSymptomViewModel(Symptom model)
        {
            Buttocks_Left = model.Buttocks_Left;
            Buttocks_Right = model.Buttocks_Right;
            Calf_Left = model.Calf_Left;
            Calf_Right = model.Calf_Right;
            Foot_Left = model.Foot_Left;
            Foot_Right = model.Foot_Right;
            Name = model.Name;
            Thigh_Left = model.Thigh_Left;
            Thigh_Right = model.Thigh_Right;
        }

        /// <summary>
        /// Leaves every flag false and both strings null; protobuf-net can create instances through
        /// this constructor before filling members.
        /// </summary>
        public ReportSymptomViewModel()
        {
        }

        /// <summary>
        /// Builds a new Symptom on each read and maps UndefinedReason to OtherString; edits to the
        /// returned object do not change this view model.
        /// </summary>
        public Symptom Model { get => new Symptom() { Buttocks_Left = this.Buttocks_Left, Buttocks_Right = this.Buttocks_Right, Calf_Left = this.Calf_Left, Calf_Right = this.Calf_Right, Foot_Left = this.Foot_Left, Foot_Right = this.Foot_Right, Name = this.Name, Thigh_Left = this.Thigh_Left, Thigh_Right = this.Thigh_Right, OtherString = this.UndefinedReason }; }

    }

}
