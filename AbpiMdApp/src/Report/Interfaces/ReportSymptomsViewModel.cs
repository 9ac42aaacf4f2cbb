/*
 * Holds the bindable list of symptom view models for a report, seeded from a new SymptomsModel
 * plus a trailing "Other" entry. Change events from each item added by InitList are re-raised
 * through this object, and SymptomsModel converts the list back into a data model snapshot.
 */
using AbpiMdApp.Report.Models;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using static AbpiMdApp.Report.Models.SymptomsModel;

namespace AbpiMdApp.Report.Interfaces
{
    [Serializable]
    [ProtoContract]
    public class ReportSymptomsViewModel : PropertyChangedTemplate
    {
        /// <summary>
        /// OverwriteList makes protobuf-net replace the list instead of appending to the collection
        /// created by the initializer.
        /// </summary>
        [ProtoMember(1, IsRequired = false, OverwriteList = true)]
        public System.Collections.ObjectModel.ObservableCollection<ReportSymptomViewModel> List { get; set; } = new System.Collections.ObjectModel.ObservableCollection<ReportSymptomViewModel>();

        /// <summary>
        /// A plain new ReportSymptomsViewModel() binds to the parameterless constructor, so the
        /// list is filled only when true is passed explicitly or InitList is called.
        /// </summary>
        public ReportSymptomsViewModel(bool initList = true)
        {
            if (initList)
            {
                InitList();
            }
        }

        public ReportSymptomsViewModel()
        {
        }

        /// <summary>
        /// Replacing List raises no notification of its own, and each call rebuilds every item,
        /// which discards earlier selections.
        /// </summary>
        public void InitList()
        {
            List =
                  new System.Collections.ObjectModel.ObservableCollection<ReportSymptomViewModel>(
                      new SymptomsModel()
                      .SymptomCollection
                      .Select(e =>
                      {
                          var symptomVM = new ReportSymptomViewModel(e);
                          symptomVM.PropertyChanged += (s, args) => { NotifyPropertyChanged(s, args); };
                          return symptomVM;
                      })
                  );

            // The Other entry starts from an empty Symptom with IsUndefined set, so its Model
            // carries the free-text reason as OtherString.
            var otherSymptomVM = new ReportSymptomViewModel(new Symptom()) { IsUndefined = true, Name = "Other" };
            otherSymptomVM.PropertyChanged += (s, e) => { NotifyPropertyChanged(s, e); };
            List.Add(otherSymptomVM);
        }

        public SymptomsModel SymptomsModel
        {
            get => new SymptomsModel()
            {
                SymptomCollection = new System.Collections.ObjectModel.ObservableCollection<Symptom>(
                    this.List.Select(e => e.Model)
                )
            }; }

    }

}
