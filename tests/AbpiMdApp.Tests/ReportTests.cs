/*
 * Exercises the report side of the program: the Excel history export, the choice of left and right
 * measurements, how ReportMetadataViewModel raises changes, and a save and reload round trip of a
 * report. The export is read back with NPOI as an .xls workbook and checked cell by cell. The
 * round trip goes through DataSerializer twice to show that risk factors and symptoms neither grow
 * nor lose their ticks on reload.
 */
using System;
using System.IO;
using System.Linq;
using AbpiMdApp.Export;
using AbpiMdApp.Report;
using AbpiMdApp.Report.Interfaces;
using NPOI.HSSF.UserModel;
using Xunit;

namespace AbpiMdApp.Tests
{
    public class ReportTests
    {
        [Fact]
        public void HistoryIsExportedOneRowPerMeasurement()
        {
            // The first measurement fills the value columns; the second only sets a left ankle
            // error, which the export turns into "PAD" in column 13.
            var first = new MeasurementData { MeasureStart = new DateTime(2024, 3, 5, 14, 7, 0), HeartRate = 72, LeftAbpi = 1.05f, RightAbpi = 0.87f };
            first.Patient.FirstName = "Ana";
            first.Patient.LastName = "Novak";
            first.EndBrachialPressure.SystolicPressure = 120;
            first.EndLeftAnklePressure.SystolicPressure = 126;
            first.PWVData.PWVValue = 8.4;
            var second = new MeasurementData { MeasureStart = new DateTime(2024, 3, 6, 9, 0, 0) };
            second.MeasurementErrors.LeftAnkleError = 1;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xls");

            try
            {
                ExcelGenerator.Export(new[] { first, second }, file);

                using (var stream = File.OpenRead(file))
                {
                    var sheet = new HSSFWorkbook(stream).GetSheetAt(0);
                    // LastRowNum is zero-based, so 2 means a header row plus one row for each of
                    // the two measurements.
                    Assert.Equal(2, sheet.LastRowNum);
                    var row = sheet.GetRow(1);
                    // The start time is exported as text in the form yyyy-MM-dd HH:mm.
                    Assert.Equal("2024-03-05 14:07", row.GetCell(0).StringCellValue);
                    Assert.Equal("Ana", row.GetCell(1).StringCellValue);
                    Assert.Equal("Novak", row.GetCell(2).StringCellValue);
                    Assert.Equal(120, row.GetCell(4).NumericCellValue);
                    Assert.Equal(126, row.GetCell(6).NumericCellValue);
                    Assert.Equal(1.05, row.GetCell(8).NumericCellValue, 2);
                    Assert.Equal(0.87, row.GetCell(9).NumericCellValue, 2);
                    Assert.Equal(72, row.GetCell(10).NumericCellValue);
                    Assert.Equal(8.4, row.GetCell(11).NumericCellValue, 6);
                    Assert.Equal("PAD", sheet.GetRow(2).GetCell(13).StringCellValue);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SelectionGivesTheMeasurementsFlaggedLeftAndRight()
        {
            var left = new ReportMeasurementData { IsLeftArmMeasurement = true };
            var right = new ReportMeasurementData { IsRightArmMeasurement = true };
            // The first entry has neither flag, so the selection must pick by flag and not by
            // position.
            var selection = new ReportMeasurementDataSelectionViewModel(new[] { new ReportMeasurementData(), right, left });

            Assert.Same(left, selection.GetLeftMeasurement());
            Assert.Same(right, selection.GetRightMeasurement());
            Assert.Null(new ReportMeasurementDataSelectionViewModel(new[] { new ReportMeasurementData() }).GetRightMeasurement());
        }

        [Fact]
        public void ChoosingOnlyARightArmMeasurementRaisesItsChangesWithThePairSet()
        {
            var right = new ReportMeasurementData { IsRightArmMeasurement = true };
            var report = new ReportMetadataViewModel { LeftArmMeasurement = new ReportMeasurementData() };
            int changes = 0;
            // The handler checks DominantArmMeasurement on every change, so SetMeasurements must
            // already have set the right measurement as dominant before it raises any change.
            report.PropertyChanged += (s, e) =>
            {
                Assert.Same(right, report.DominantArmMeasurement);
                changes++;
            };

            // Passing null for the left side with a right-arm measurement has to leave LeftArmUsed
            // false.
            report.SetMeasurements(null, right);

            Assert.True(changes > 0);
            Assert.False(report.LeftArmUsed);
        }

        [Fact]
        public void ReopenedReportKeepsItsRiskFactorsAndSymptoms()
        {
            // The measurements' WPF members cannot be loaded off Windows; the report is stored here without them.
            ProtoBuf.Meta.RuntimeTypeModel.Default.Add(typeof(ReportMeasurementData), false);
            string folder = Path.Combine(Path.GetTempPath(), "ralvinex-report-" + Guid.NewGuid().ToString("N"));
            var report = new ReportMetadataViewModel { ReportId = Guid.NewGuid() };
            // One risk factor is ticked before saving so the reload can show that selections
            // survive.
            report.RiskFactors.List[0].IsSelected = true;
            int riskFactors = report.RiskFactors.List.Count;
            int symptoms = report.ReportSymptoms.List.Count;

            try
            {
                DataSerializer.SaveObject(report, report.ReportId, "doctor@example.org", folder);
                // Loading and saving again before the final load shows that a reload does not
                // append to the risk-factor and symptom lists; their counts must still equal the
                // originals.
                DataSerializer.SaveObject(DataSerializer.LoadFiles<ReportMetadataViewModel>(folder, "doctor@example.org").Single(), report.ReportId, "doctor@example.org", folder);
                var reopened = DataSerializer.LoadFiles<ReportMetadataViewModel>(folder, "doctor@example.org").Single();

                Assert.Equal(riskFactors, reopened.RiskFactors.List.Count);
                Assert.Equal(symptoms, reopened.ReportSymptoms.List.Count);
                Assert.True(reopened.RiskFactors.List[0].IsSelected);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TickingARiskFactorChangesTheReport()
        {
            var report = new ReportMetadataViewModel();
            // RiskFactors is replaced first, so the report has to listen to the new instance, and
            // the last change it raises must be named RiskFactors.
            report.RiskFactors = new RiskFactorsViewModel(new Report.Models.RiskFactorsModel());
            string changed = null;
            report.PropertyChanged += (s, e) => changed = e.PropertyName;

            report.RiskFactors.List[0].IsSelected = true;

            Assert.Equal(nameof(ReportMetadataViewModel.RiskFactors), changed);
        }
    }
}
