using System;
using System.Collections.Generic;
using System.Linq;
using AbpiMdApp.Report.Models;

namespace AbpiMdApp.Report.Components
{
    /// <summary>
    /// The patient as the printout shows it.
    /// </summary>
    public class PatientDataViewModel
    {
        public PatientDataViewModel(PatientData patient)
        {
            Patient = patient ?? new PatientData();
        }

        public PatientData Patient { get; }

        public string Name => (Patient.FirstName + " " + Patient.LastName).Trim();

        public string Gender => Patient.Gender?.ToString();
    }

    /// <summary>
    /// The institution, operator and kind of measurement in the printout's header.
    /// </summary>
    public class InstitutionDataViewModel
    {
        public InstitutionDataViewModel(InstitutionData institution)
        {
            Institution = institution ?? new InstitutionData();
        }

        public InstitutionData Institution { get; }

        public string OperatorName { get; set; }

        public string MeasurementType { get; set; }

        public string MeasurementTypeFullName { get; set; }
    }

    /// <summary>
    /// The measurements of the left and the right arm that the printout rests on.
    /// </summary>
    public class MeasurementMetadataViewModel
    {
        public MeasurementMetadataViewModel(ReportMeasurementData left, ReportMeasurementData right)
        {
            Left = left;
            Right = right;
        }

        public ReportMeasurementData Left { get; }

        public ReportMeasurementData Right { get; }

        public bool HasBothMeasurements => Left != null && Right != null;
    }

    /// <summary>
    /// The report's id and date in the printout's header.
    /// </summary>
    public class ReportMetadataViewModel
    {
        public ReportMetadataViewModel(ReportData reportData)
        {
            ReportId = reportData.Id;
            TimeOfMeasurement = reportData.TimeOfMeasurement;
        }

        public Guid? ReportId { get; set; }

        public DateTime? TimeOfMeasurement { get; set; }
    }

    /// <summary>
    /// The risk factors present, as text.
    /// </summary>
    public class RiskFactorsViewModel
    {
        public RiskFactorsViewModel(RiskFactorsModel model)
        {
            Items = model.RiskFactorCollection.Where(f => f.Present).Select(f => Localization.Reports.Get(f.Name)).ToList();
        }

        public List<string> Items { get; }
    }

    /// <summary>
    /// The symptoms found, as text.
    /// </summary>
    public class SymptomsViewModel
    {
        public SymptomsViewModel(SymptomsModel model)
        {
            Items = model.SymptomCollection.Where(s => s.Present || s.IsSelected || !string.IsNullOrWhiteSpace(s.OtherString))
                .Select(s => string.IsNullOrWhiteSpace(s.OtherString) ? Localization.Reports.Get(s.Name) : s.OtherString).ToList();
        }

        public List<string> Items { get; }
    }

    /// <summary>
    /// The diagnoses chosen, as code and text.
    /// </summary>
    public class ICDDiagnosesViewModel
    {
        public ICDDiagnosesViewModel(ICDDiagnosisModel first, ICDDiagnosisModel second, ICDDiagnosisModel third)
        {
            Items = new[] { first, second, third }.Where(d => d != null && d.Code != ICDDiagnosisModel.ICDCodes.None)
                .Select(d => d.Code + " " + Localization.Reports.Get(d.Description)).ToList();
        }

        public List<string> Items { get; }
    }
}
