using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GDTParser.V21
{
    /// <summary>
    /// The lines of a GDT 2.1 record. Each line is "LLLFFFFcontent" and CR LF, where LLL is the line's length in
    /// bytes (CR LF included) and FFFF the field id.
    /// </summary>
    internal static class GdtRecord
    {
        public const string RecordType = "8000";
        public const string RecordLength = "8100";
        public const string DateFormat = "ddMMyyyy";
        public const string TimeFormat = "HHmmss";

        /// <summary>
        /// The fields of text in order; false when a line's length or field id is malformed.
        /// </summary>
        public static bool TryRead(string text, out List<KeyValuePair<string, string>> fields)
        {
            fields = new List<KeyValuePair<string, string>>();
            foreach (string line in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.Length < 7 || !int.TryParse(line.Substring(0, 3), NumberStyles.None, CultureInfo.InvariantCulture, out int length)
                    || length != line.Length + 2 || !int.TryParse(line.Substring(3, 4), NumberStyles.None, CultureInfo.InvariantCulture, out _))
                {
                    return false;
                }
                fields.Add(new KeyValuePair<string, string>(line.Substring(3, 4), line.Substring(7)));
            }
            return true;
        }

        public static void Write(StringBuilder record, string field, string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                record.Append((content.Length + 9).ToString("000", CultureInfo.InvariantCulture)).Append(field).Append(content).Append("\r\n");
            }
        }

        public static DateTime? ReadDate(string content)
        {
            return DateTime.TryParseExact(content, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : (DateTime?)null;
        }
    }
}
