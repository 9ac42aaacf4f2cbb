/*
 * Holds the ASCII command words sent to the device. Each one is passed as text to
 * CommandPackage.Create, which adds CR LF and wraps it in a framed packet. The class has no
 * behavior of its own.
 */
namespace AbpiMdApp.Connectivity.Models
{
    public class AbpiCommand
    {
        /// <summary>
        /// The fields are static readonly rather than const, so they are read at run time and
        /// cannot be used as switch case labels.
        /// </summary>
        public static readonly string StatusCmd = "STATUS";
        public static readonly string DeviceIdCmd = "GETMODID";
        public static readonly string DeviceDetailsCmd = "GETMODDET";
        public static readonly string GetVendor = "GETVENDOR";
        public static readonly string ResetVendor = "RESETVENDOR";
        public static readonly string UpdateCmd = "UPDATE";
        public static readonly string UpdateEndCmd = "UPDATEEND";
        public static readonly string StartUpdatingCmd = "STARTPROG";
        public static readonly string StopCmd = "STOP";
        public static readonly string RestartCmd = "RESTART";
        public static readonly string SetUpdateImagesCmd = "SETUPDATEIMAGES";
        public static readonly string DbExportCmd = "DBEXPORT";
        public static readonly string StartMeasurementCmd = "STARTMEAS";
        public static readonly string GoToBootCmd = "GOTOBOOT";
        public static readonly string SetSerialCmd = "SETSERIAL";
        public static readonly string SetTimeCmd = "SETTIME";
        public static readonly string TimeInfoCmd = "TIMEINFO";
    }
}
