/*
 * Holds the report's three chosen diagnoses, stored with protobuf-net as members 1 to 3, and a
 * List of choices built from ICDDiagnosisModel.ICDCodesList, one model per code; List has no
 * ProtoMember, so it is not stored.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AbpiMdApp.Report.Models;
using ProtoBuf;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// The report's three ICD diagnoses, chosen from the known codes.
    /// </summary>
    [ProtoContract]
    public class ICDDiagnosesViewModel : PropertyChangedTemplate
    {
        private ICDDiagnosisModel first;
        private ICDDiagnosisModel second;
        private ICDDiagnosisModel third;

        /// <summary>
        /// Passing false leaves List null; the parameterless constructor passes true.
        /// </summary>
        public ICDDiagnosesViewModel(bool initList)
        {
            if (initList)
            {
                List = new ObservableCollection<ICDDiagnosisModel>(ICDDiagnosisModel.ICDCodesList.Select(code => new ICDDiagnosisModel() { Code = code }));
            }
        }

        public ICDDiagnosesViewModel() : this(true)
        {
        }

        public ObservableCollection<ICDDiagnosisModel> List { get; set; }

        /// <summary>
        /// Each setter raises change notification through the inherited NotifyPropertyChanged, even
        /// when the value is unchanged.
        /// </summary>
        [ProtoMember(1)]
        public ICDDiagnosisModel First { get => first; set { first = value; NotifyPropertyChanged(nameof(First)); } }

        [ProtoMember(2)]
        public ICDDiagnosisModel Second { get => second; set { second = value; NotifyPropertyChanged(nameof(Second)); } }

        [ProtoMember(3)]
        public ICDDiagnosisModel Third { get => third; set { third = value; NotifyPropertyChanged(nameof(Third)); } }
    }
}
