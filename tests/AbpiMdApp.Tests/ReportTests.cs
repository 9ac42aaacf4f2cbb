using System;
using System.IO;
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
                    Assert.Equal(2, sheet.LastRowNum);
                    var row = sheet.GetRow(1);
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
            var selection = new ReportMeasurementDataSelectionViewModel(new[] { new ReportMeasurementData(), right, left });

            Assert.Same(left, selection.GetLeftMeasurement());
            Assert.Same(right, selection.GetRightMeasurement());
            Assert.Null(new ReportMeasurementDataSelectionViewModel(new[] { new ReportMeasurementData() }).GetRightMeasurement());
        }
    }
}
