/*
 * Parses device replies whose payload is ASCII text. Each constructor runs after the base class
 * has split the frame, decodes Data as ASCII and fills its properties. A status word is mapped to
 * DeviceStatus, space-separated KEY:value fields give identity and details, a number gives the
 * vendor, and generic replies get an ok check. Parsing errors surface as exceptions thrown from
 * the constructors.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace AbpiMdApp.Connectivity.Models
{
    public class StatusPackage : AbpiPackage
    {
        public DeviceStatus Status { get; set; }
        public StatusPackage(byte[] buffer) : base(buffer)
        {
            // Spaces are removed so that a multi-word status matches a single enum member name.
            // The parse ignores case and throws ArgumentException when no member matches.
            var statusString = Encoding.ASCII.GetString(Data).Replace(" ", "");
            Status = (DeviceStatus)Enum.Parse(typeof(DeviceStatus), statusString, true);

        }
    }

    public class DeviceIDPackage : AbpiPackage
    {
        private string _dataString;
        #region Attributes
        public string Name { get; set; }
        public string Role { get; set; }
        public string SerialNumber { get; set; }
        public string BluetoothAddress { get; set; }
        #endregion

        public DeviceIDPackage(byte[] buffer) : base(buffer)
        {
            _dataString = Encoding.ASCII.GetString(Data);

            Name = GetValue("MODNAME");
            Role = GetValue("MODROLE");
            SerialNumber = GetValue("MODSN");
            BluetoothAddress = GetValue("MODBT");
        }

        /// <summary>
        /// Finds the last occurrence of "KEY:" and returns the text after it, up to the next space,
        /// or up to CR when it is the final field. For "MODNAME:ABC MODSN:12\r\n" with key MODSN,
        /// startIndex is 18. The remainder "12\r\n" has no space and CR is at 2, so the result is
        /// "12".
        /// </summary>
        public string GetValue(string keyName)
        {
            keyName += ":";
            int startIndex = _dataString.LastIndexOf(keyName) + keyName.Length;
            int endIndex = _dataString.Substring(startIndex).IndexOf(" ");
            // If neither a space nor a CR follows the value, endIndex stays -1 and Substring
            // throws ArgumentOutOfRangeException.
            if (endIndex < 0)
                endIndex = _dataString.Substring(startIndex).IndexOf("\r");

            return _dataString.Substring(startIndex, endIndex);
        }
    }

    public class VendorPackage : AbpiPackage
    {
        private string _dataString;
        public Vendor Vendor { get; set; }

        public VendorPackage(byte[] buffer) : base(buffer)
        {
            _dataString = Encoding.ASCII.GetString(Data);
            // Takes the first run of digits in the reply, so "V7" gives 7. With no digits the
            // match value is empty and Int32.Parse throws FormatException.
            Vendor = (Vendor)Int32.Parse(Regex.Match(_dataString, @"\d+").Value);
        }
    }

    public class DeviceDetailsPackage : AbpiPackage
    {
        private string _dataString;

        #region Attibutes
        public string ModelNumber { get; set; }
        public string ReferenceNumber { get; set; }
        public string HardwareVersion { get; set; }
        public Version FirmwareVersion { get; set; }
        public Version GuiVersion { get; set; }
        public DateTime CalibrationDate { get; set; }
        public DateTime ProductionDate { get; set; }
		public DateTime CalibrationReminderDate { get; set; }
		#endregion
		public DeviceDetailsPackage(byte[] buffer) : base(buffer)
        {
            _dataString = Encoding.ASCII.GetString(Data);

            ModelNumber = GetValue("MODMODEL");
            ReferenceNumber = GetValue("MODREF");
            // Version strings need two to four dot-separated numbers, otherwise the Version
            // constructor throws.
            FirmwareVersion = new Version(GetValue("MODSW"));
            GuiVersion = new Version(GetValue("MODGUI"));
            HardwareVersion = GetValue("MODHW");
            // Dates have a day and month with optional leading zeros and a four-digit year. They
            // are parsed with the invariant culture, so the result does not depend on the
            // machine's locale.
            ProductionDate = DateTime.ParseExact(GetValue("MODPROD"), "d.M.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            CalibrationDate = DateTime.ParseExact(GetValue("MODCALIB"), "d.M.yyyy", System.Globalization.CultureInfo.InvariantCulture);
            // The reminder arrives as a numeric Unix time stamp rather than a formatted date.
            CalibrationReminderDate = Extensions.UnixTimeStampToDateTime(Double.Parse(GetValue("MODCREM")));
        }

        /// <summary>
        /// Does the same lookup as DeviceIDPackage.GetValue and fails the same way when no space or
        /// CR follows the value.
        /// </summary>
        public string GetValue(string keyName)
        {
            keyName += ":";
            int startIndex = _dataString.LastIndexOf(keyName) + keyName.Length;
            int endIndex = _dataString.Substring(startIndex).IndexOf(" ");
            if (endIndex < 0)
                endIndex = _dataString.Substring(startIndex).IndexOf("\r");

            return _dataString.Substring(startIndex, endIndex);
        }
    }

    public class ResponsePackage : AbpiPackage
    {
        public bool StatusOK;
        public string ResponseMessage
        {
            get
            {
                // Recomputed on every read. CR and LF are stripped, so a reply of "OK\r\n"
                // compares as "OK".
                return _dataString?.Replace("\r", "").Replace("\n", "");
            }
        }

        private string _dataString;

        public ResponsePackage(byte[] buffer) : base(buffer)
        {
            _dataString = Encoding.ASCII.GetString(Data);

            // A reply is accepted when its text is "ok" in any letter case, or is a single NUL
            // character.
            StatusOK = (ResponseMessage != null && ResponseMessage.ToLower() == "ok") || ResponseMessage == "\0";
        }
    }
}
