/*
 * Holds the patient and test fields of a GDT 2.1 test request read from text, and is stored with
 * protobuf-net under the numbered members. TryParse hands the text to GdtRecord.TryRead, checks
 * that a record-type field 8000 holds 6302, and only then copies the known field ids onto the
 * properties.
 */
using System;
using ProtoBuf;

namespace GDTParser.V21
{
    /// <summary>
    /// A GDT 2.1 "new test request" (record type 6302) sent by the practice software.
    /// </summary>
    [ProtoContract]
    public class NewTestRequestObject
    {
        /// <summary>
        /// Compared with the value of field 8000; it is not a field id of its own.
        /// </summary>
        public const string RecordType = "6302";

        /// <summary>
        /// The ProtoMember numbers identify the values in stored data, so changing one makes
        /// earlier data load into a different property.
        /// </summary>
        [ProtoMember(1)]
        public string SentenceName { get; set; }
        [ProtoMember(2)]
        public string GDTReceiver { get; set; }
        [ProtoMember(3)]
        public string GDTSender { get; set; }
        [ProtoMember(4)]
        public string GDTVersion { get; set; }
        [ProtoMember(5)]
        public string PatientNumber { get; set; }
        [ProtoMember(6)]
        public string PatientName { get; set; }
        [ProtoMember(7)]
        public string PatientFirstName { get; set; }
        [ProtoMember(8)]
        public DateTime? PatientDateOfBirth { get; set; }
        /// <summary>
        /// "1" male, "2" female.
        /// </summary>
        [ProtoMember(9)]
        public string PatientSex { get; set; }
        [ProtoMember(10)]
        public string PatientStreet { get; set; }
        [ProtoMember(11)]
        public string PatientResidence { get; set; }
        [ProtoMember(12)]
        public string TestId { get; set; }
        /// <summary>
        /// Field 8402, handed back unchanged in the result (6310).
        /// </summary>
        [ProtoMember(13)]
        public string DeviceAndMethodSpecificField { get; set; }

        /// <summary>
        /// Reads a 6302 record; false, leaving this object as it was, for a text without one or with a malformed line.
        /// </summary>
        public bool TryParse(string gdtText)
        {
            // Both checks come before any assignment, so a false result leaves every property as
            // it was.
            if (!GdtRecord.TryRead(gdtText, out var fields) || !fields.Exists(f => f.Key == GdtRecord.RecordType && f.Value == RecordType))
            {
                return false;
            }
            // Fields are applied in text order, so a repeated id keeps its last value; ids not
            // listed below are ignored, and properties with no field in the text keep their
            // earlier values.
            foreach (var field in fields)
            {
                switch (field.Key)
                {
                    case GdtRecord.RecordType: SentenceName = field.Value; break;
                    case "8315": GDTReceiver = field.Value; break;
                    case "8316": GDTSender = field.Value; break;
                    case "9218": GDTVersion = field.Value; break;
                    case "3000": PatientNumber = field.Value; break;
                    case "3101": PatientName = field.Value; break;
                    case "3102": PatientFirstName = field.Value; break;
                    // ReadDate gives null unless the text is exactly ddMMyyyy, e.g. 03051990 is 3
                    // May 1990 but 3.5.1990 is null.
                    case "3103": PatientDateOfBirth = GdtRecord.ReadDate(field.Value); break;
                    case "3110": PatientSex = field.Value; break;
                    case "3107": PatientStreet = field.Value; break;
                    case "3106": PatientResidence = field.Value; break;
                    case "8410": TestId = field.Value; break;
                    case "8402": DeviceAndMethodSpecificField = field.Value; break;
                }
            }
            return true;
        }
    }
}
