/*
 * Builds the GDT 2.1 result record (6310) from properties the caller sets. ToMessage writes each
 * field through GdtRecord.Write into a body, then builds a head with the record type and the total
 * length, and returns head followed by body. Write leaves out null or empty values, so text
 * properties left unset produce no line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GDTParser.V21.Enums;

namespace GDTParser.V21
{
    /// <summary>
    /// A GDT 2.1 "transfer test data" record (record type 6310) answering a test request.
    /// </summary>
    public class TestDataTransferObject
    {
        public const string RecordType = "6310";

        public string SentenceName { get; set; } = RecordType;
        public string GDTReceiver { get; set; }
        public string GDTSender { get; set; }
        /// <summary>
        /// Written as its number in field 9206, so Sex0103 gives "3".
        /// </summary>
        public SetType SetTypeUsed { get; set; } = SetType.Sex0103;
        public string GDTVersion { get; set; } = "02.10";
        public string PatientNumber { get; set; }
        public string PatientName { get; set; }
        public string PatientFirstName { get; set; }
        public DateTime? PatientDateOfBirth { get; set; }
        public string PatientSex { get; set; }
        public string SoftwareEntityResponsible { get; set; }
        public string SoftwareName { get; set; }
        public string SoftwareReleaseState { get; set; }
        public string DeviceAndMethodSpecificField { get; set; }
        public string TestId { get; set; }
        public string TestName { get; set; }
        public string TestStatus { get; set; }
        public DateTime ReadingDate { get; set; }
        public DateTime ReadingTime { get; set; }
        public DateTime TreatmentDataDaySaved { get; set; }
        public DateTime TreatmentDataTimeSaved { get; set; }
        /// <summary>
        /// Each entry becomes its own 6302 line, in list order; a null list writes none.
        /// </summary>
        public List<string> FileAttributeList { get; set; } = new List<string>();
        public string FileFormat { get; set; }
        public string FileContent { get; set; }
        public string FileReference { get; set; }

        /// <summary>
        /// The record as text; its length field (8100) holds the record's size in bytes.
        /// </summary>
        public string ToMessage()
        {
            var body = new StringBuilder();
            GdtRecord.Write(body, "8315", GDTReceiver);
            GdtRecord.Write(body, "8316", GDTSender);
            GdtRecord.Write(body, "9206", ((int)SetTypeUsed).ToString(CultureInfo.InvariantCulture));
            GdtRecord.Write(body, "9218", GDTVersion);
            GdtRecord.Write(body, "3000", PatientNumber);
            GdtRecord.Write(body, "3101", PatientName);
            GdtRecord.Write(body, "3102", PatientFirstName);
            // Of the date fields only the birth date is nullable, and a null one writes no line.
            GdtRecord.Write(body, "3103", PatientDateOfBirth?.ToString(GdtRecord.DateFormat, CultureInfo.InvariantCulture));
            GdtRecord.Write(body, "3110", PatientSex);
            GdtRecord.Write(body, "0102", SoftwareEntityResponsible);
            GdtRecord.Write(body, "0103", SoftwareName);
            GdtRecord.Write(body, "0132", SoftwareReleaseState);
            GdtRecord.Write(body, "8402", DeviceAndMethodSpecificField);
            GdtRecord.Write(body, "8410", TestId);
            GdtRecord.Write(body, "8411", TestName);
            GdtRecord.Write(body, "8418", TestStatus);
            // The reading and saving dates and times are not nullable, so these four lines are
            // always written, the dates as ddMMyyyy and the times as HHmmss, e.g. 14:05:09 gives
            // 140509.
            GdtRecord.Write(body, "8432", ReadingDate.ToString(GdtRecord.DateFormat, CultureInfo.InvariantCulture));
            GdtRecord.Write(body, "8439", ReadingTime.ToString(GdtRecord.TimeFormat, CultureInfo.InvariantCulture));
            GdtRecord.Write(body, "6200", TreatmentDataDaySaved.ToString(GdtRecord.DateFormat, CultureInfo.InvariantCulture));
            GdtRecord.Write(body, "6201", TreatmentDataTimeSaved.ToString(GdtRecord.TimeFormat, CultureInfo.InvariantCulture));
            foreach (string attribute in FileAttributeList ?? Enumerable.Empty<string>())
            {
                GdtRecord.Write(body, "6302", attribute);
            }
            GdtRecord.Write(body, "6303", FileFormat);
            GdtRecord.Write(body, "6304", FileContent);
            GdtRecord.Write(body, "6305", FileReference);

            var head = new StringBuilder();
            // Each line's length is its content plus 9 (three length digits, four field digits, CR
            // LF), e.g. SentenceName 6310 gives "013", "8000", "6310" and CR LF, 13 characters in
            // all.
            GdtRecord.Write(head, GdtRecord.RecordType, SentenceName);
            // The length line itself is 14 bytes: "014", "8100" and five digits, then CR LF.
            int length = head.Length + 14 + body.Length;
            // The count is of characters, e.g. a 13-character head and a 200-character body give
            // 13 + 14 + 200 = 227, written as 00227; it equals the byte count when the text is
            // encoded one byte per character.
            GdtRecord.Write(head, GdtRecord.RecordLength, length.ToString("00000", CultureInfo.InvariantCulture));
            // The head goes first so the record starts with 8000 and 8100, and the length,
            // computed before head and body are joined, covers both.
            return head.Append(body).ToString();
        }
    }
}
