/*
 * Builds an Excel 97 workbook in memory with NPOI's HSSF model: a header row of localized titles,
 * then one row per measurement in the order the sequence yields them. The whole workbook is then
 * written to the file in one step. Cells are placed by fixed column numbers 0 to 13, which must
 * stay aligned with the order of the headers array.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace AbpiMdApp.Export
{
    /// <summary>
    /// Writes the measurement history as an Excel 97 workbook (.xls), one row per measurement.
    /// </summary>
    public static class ExcelGenerator
    {
        public static void Export(IEnumerable<MeasurementData> measurements, string fileName)
        {
            var workbook = new HSSFWorkbook();
            ISheet sheet = workbook.CreateSheet(Localization.Get("History"));
            // There are 14 titles, and each title's index is the column number that the data cells
            // use below.
            string[] headers =
            {
                Localization.Get("Date"), Localization.Get("PatientName"), Localization.Get("PatientLastname"), Localization.Get("Number"),
                Localization.Get("Arm") + " " + Localization.Get("SystolicPressure"), Localization.Get("Arm") + " " + Localization.Get("DiastolicPressure"),
                Localization.Get("LeftAnkle"), Localization.Get("RightAnkle"), Localization.Get("LeftAbpi"), Localization.Get("RightAbpi"),
                Localization.Get("HeartRate"), Localization.Get("PWVEstimatedcfPWV"), Localization.Get("PWVbaPWV"), Localization.Get("Error")
            };
            IRow header = sheet.CreateRow(0);
            for (int i = 0; i < headers.Length; i++)
            {
                header.CreateCell(i).SetCellValue(headers[i]);
            }

            int rowIndex = 1;
            foreach (MeasurementData measurement in measurements)
            {
                IRow row = sheet.CreateRow(rowIndex++);
                // Stored as invariant text such as "2024-03-05 14:30", not as an Excel date cell,
                // so the display does not depend on the reader's locale.
                row.CreateCell(0).SetCellValue(measurement.MeasureStart.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture));
                row.CreateCell(1).SetCellValue(measurement.Patient?.FirstName ?? "");
                row.CreateCell(2).SetCellValue(measurement.Patient?.LastName ?? "");
                row.CreateCell(3).SetCellValue(measurement.Patient?.IdNumber ?? "");
                // A missing pressure is written as 0 rather than left as an empty cell.
                row.CreateCell(4).SetCellValue(measurement.EndBrachialPressure?.SystolicPressure ?? 0);
                row.CreateCell(5).SetCellValue(measurement.EndBrachialPressure?.DiastolicPressure ?? 0);
                row.CreateCell(6).SetCellValue(measurement.EndLeftAnklePressure?.SystolicPressure ?? 0);
                row.CreateCell(7).SetCellValue(measurement.EndRightAnklePressure?.SystolicPressure ?? 0);
                // Rounded to two decimals before writing, so 0.9849 is stored as 0.98.
                row.CreateCell(8).SetCellValue(System.Math.Round(measurement.LeftAbpi, 2));
                row.CreateCell(9).SetCellValue(System.Math.Round(measurement.RightAbpi, 2));
                row.CreateCell(10).SetCellValue(measurement.HeartRate);
                // Without a value, the cell is never created, so the column stays empty instead of
                // showing 0.
                if (measurement.PWVData.PWVValue.HasValue)
                {
                    row.CreateCell(11).SetCellValue(measurement.PWVData.PWVValue.Value);
                }
                if (measurement.PWVData.baPWVValue.HasValue)
                {
                    row.CreateCell(12).SetCellValue(measurement.PWVData.baPWVValue.Value);
                }
                var errors = measurement.MeasurementErrors;
                // The three sites' error codes are combined with bitwise OR before conversion to
                // text, so a code from any site appears, and a missing error object counts as 0.
                row.CreateCell(13).SetCellValue(ErrorData.ErrorNumberToErrorString((errors?.BrachialError ?? 0) | (errors?.LeftAnkleError ?? 0) | (errors?.RightAnkleError ?? 0)));
            }

            // File.Create overwrites any existing file, and the stream is closed once the workbook
            // has been written.
            using (var file = File.Create(fileName))
            {
                workbook.Write(file);
            }
        }
    }
}
