using System;

namespace AbpiMdApp.Connectivity
{
    /// <summary>
    /// Taken from PWVMEasCheck.
    /// </summary>
    public struct DeviceData_t
    {
        /// <summary>
        /// The string fields are unmanaged pointers that have to be marshalled by the caller; the
        /// struct layout has to match the native side.
        /// </summary>
        public IntPtr FriendlyName;
        public IntPtr DeviceDescription;
        public IntPtr BusReportedDeviceDesc;
        public IntPtr InstanceID;
        public IntPtr COMPort;
        public char IsABPI;
    }

    /// <summary>
    /// Taken from PWVMEasCheck.
    /// </summary>
    public struct COMPortData_t
    {
        /// <summary>
        /// Points to DeviceNum pointers, each to a DeviceData_t.
        /// </summary>
        public IntPtr Devices; // IntPtr[]
        public int DeviceNum;
    }
}
