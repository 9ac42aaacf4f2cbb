/*
 * Adapts a RiskFactorsModel into a bindable list of named yes/no items and back again.
 * RiskFactorsViewModel wraps each risk factor in a RiskFactorViewModel, re-raises item changes,
 * and reports RiskFactorsModel as changed when the list itself changes; both classes build fresh
 * model objects on every read.
 */
using AbpiMdApp.Report.Models;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using static AbpiMdApp.Report.Models.RiskFactorsModel;

namespace AbpiMdApp.Report.Interfaces
{
    [Serializable]
    [ProtoContract]
    public class RiskFactorsViewModel : PropertyChangedTemplate
    {

        [ProtoMember(1, IsRequired = false, OverwriteList = true)]
           
        public System.Collections.ObjectModel.ObservableCollection<RiskFactorViewModel> List { get; set; } = new System.Collections.ObjectModel.ObservableCollection<RiskFactorViewModel>();

        /// <summary>
        /// Only items wrapped here have their PropertyChanged forwarded; items added to List later
        /// raise just the collection-level RiskFactorsModel notification.
        /// </summary>
        public RiskFactorsViewModel(RiskFactorsModel data)
        {
            foreach (var item in data.RiskFactorCollection)
            {
                var riskFactorVM = new RiskFactorViewModel(item);
                List.Add(riskFactorVM);
                riskFactorVM.PropertyChanged += (s, e) =>
                {
                    NotifyPropertyChanged(s, e);
                };

            }

            List.CollectionChanged += (s, e) => NotifyPropertyChanged(nameof(RiskFactorsModel));
            
        }

        /// <summary>
        /// Creates an empty list with no subscriptions, so an instance made this way forwards no
        /// item changes.
        /// </summary>
        public RiskFactorsViewModel() {   }

        /// <summary>
        /// Maps IsSelected to Present for every item; for example, a selected item named X becomes
        /// a RiskFactor with Name X and Present true.
        /// </summary>
        public RiskFactorsModel RiskFactorsModel { get => new RiskFactorsModel() { RiskFactorCollection = new System.Collections.ObjectModel.ObservableCollection<RiskFactor>(this.List.Select(e => new RiskFactor() { Name = e.Name, Present = e.IsSelected})) }; }

    }

    [Serializable]
    [ProtoContract]
    public class RiskFactorViewModel : PropertyChangedTemplate
    {
        private bool isSelected = default;
        [ProtoMember(1, IsRequired = false)]
        public bool IsSelected { get => isSelected; set { isSelected = value; NotifyPropertyChanged(nameof(IsSelected)); } }

        private string name = default;
        [ProtoMember(2, IsRequired = false)]
        public string Name { get => name; set { name = value; NotifyPropertyChanged(nameof(Name)); } }

        public RiskFactorViewModel(RiskFactor data)
        {
            this.IsSelected = data.Present;
            this.Name = data.Name;
        }

        public RiskFactorViewModel()
        {
            
        }

        /// <summary>
        /// Uses the same Name and Present mapping as RiskFactorsModel and builds a new object on
        /// each read.
        /// </summary>
        public RiskFactor RiskFactor
        {
            get => new RiskFactor() { Name = Name, Present = IsSelected};
        }



    }

}
