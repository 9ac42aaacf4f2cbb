/*
 * Wraps the report-type number so it can be serialized and bound, naming it through the localized
 * report strings.
 */
using ProtoBuf;

namespace AbpiMdApp.Report.Interfaces
{
    /// <summary>
    /// The kind of report: 0 standard, 1 advanced (two pages), 2 blood pressure.
    /// </summary>
    [ProtoContract]
    public class ReportType
    {
        [ProtoMember(1, IsRequired = true)]
        public int Value { get; set; }

        public string Name
        {
            get
            {
                switch (Value)
                {
                    case 0: return Localization.Reports.Get("ReportTypeStandard");
                    case 1: return Localization.Reports.Get("ReportTypeAdvanced");
                    // Any number but 0 and 1, negatives included, gets the blood-pressure name.
                    default: return Localization.Reports.Get("BloodPressure");
                }
            }
        }

        /// <summary>
        /// Equal by Value, with the Value itself as hash, so separate instances of one type match
        /// in lists and selectors.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ReportType other && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value;
        }
    }
}
