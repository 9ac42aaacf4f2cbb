using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// The measurements a report can use, each flagged as the left or the right arm's.
    /// </summary>
    public class ReportMeasurementDataSelectionViewModel
    {
        public ReportMeasurementDataSelectionViewModel(IEnumerable<ReportMeasurementData> list)
        {
            List = new ObservableCollection<ReportMeasurementData>(list);
        }

        public ObservableCollection<ReportMeasurementData> List { get; set; }

        public ReportMeasurementData GetLeftMeasurement()
        {
            return List.FirstOrDefault(m => m.IsLeftArmMeasurement);
        }

        public ReportMeasurementData GetRightMeasurement()
        {
            return List.FirstOrDefault(m => m.IsRightArmMeasurement);
        }
    }
}
