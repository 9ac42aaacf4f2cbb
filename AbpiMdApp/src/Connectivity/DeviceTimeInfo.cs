using System.Linq;

namespace AbpiMdApp.Connectivity
{
    /// <summary>
    /// Clock state reported by the device. The epochs are in seconds but the offset is in minutes,
    /// so multiply the offset by 60 before combining them: 120 minutes is 7200 seconds.
    /// </summary>
    public class DeviceTimeInfo
    {
        /// <summary>
        /// The current time in local time format (seconds) based on the device's clock
        /// </summary>
        public long CurrentLocalEpoch { get; set; }

        /// <summary>
        /// Contains information of there's a sync reference in the device from the application
        /// </summary>
        public int HasSyncReference { get; set; }

        /// <summary>
        /// The sync reference in epoch format (if it exists) 
        /// </summary>
        public long SyncReferenceEpoch { get; set; }

        /// <summary>
        /// The time zone offset in minutes of the device (local) from UTC time
        /// Should be the same as the machine's timezone offset
        /// </summary>
        public int TimeZoneOffsetMinutes { get; set; }

        /// <summary>
        /// The time in seconds that the device must wait to adjust its time to UTC time
        /// E.g. During DST end the clocks go one hour back. The device will go back exactly
        /// one hour in the next cycle (after 60 minutes)
        /// Until that time is reached the device is in a "Transition" state and cannot execute measurements
        /// </summary>
        public int CalibrationSteps { get; set; }
    }
}
