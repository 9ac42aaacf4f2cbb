/*
 * Lists the machine's COM ports through a native library and turns each entry into a managed
 * COMPort record. GetComPorts asks the library to fill a COMPortData_t and walks its unmanaged
 * array of DeviceData_t structures by pointer arithmetic. It copies each ANSI string field, then
 * hands the structure back to the library to release. It returns null when the native call reports
 * a nonzero result.
 */
using System;
using System.Runtime.InteropServices;

namespace AbpiMdApp.Connectivity
{
    public class COMPort
    {
        public string PortName;
        public string PortFriendly;
        public string InstanceID;
        public string BusReportedDeviceDesc;
        public string DeviceDescription;
        /// <summary>
        /// True when the bus-reported description, lower-cased, equals "abpi-20"; a null
        /// description gives false.
        /// </summary>
        public bool IsABPI;
    }

    public class ComList
    {
        [DllImport("Dependencies\\ComList.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getComPorts(ref COMPortData_t data);

        [DllImport("Dependencies\\ComList.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int freeComPorts(ref COMPortData_t data);

        /// <summary>
        /// Kept as a field between the fill and free calls, so the same structure the library
        /// filled is the one passed back to freeComPorts.
        /// </summary>
        private COMPortData_t deviceData;

        public COMPort[] GetComPorts()
        {
            COMPort[] comPort = null;

            deviceData = new COMPortData_t();

            int res = getComPorts(ref deviceData);

            if (res == 0)
            {
                // Initialize serial port data to the size of the device count in deviceData array
                comPort = new COMPort[deviceData.DeviceNum];

                // Number of bytes for one structure in unmanaged memory
                int sizeOfData = Marshal.SizeOf(typeof(DeviceData_t));

                for (int i = 0; i < deviceData.DeviceNum; i++)
                {
                    // Element i starts at Devices plus i times the size of one structure. For
                    // example, if one structure is 40 bytes, entry i = 2 starts 80 bytes in.
                    DeviceData_t ptrResult = (DeviceData_t)Marshal.PtrToStructure(new IntPtr(deviceData.Devices.ToInt64() + i * sizeOfData), typeof(DeviceData_t));

                    comPort[i] = new COMPort
                    {
                        PortName = Marshal.PtrToStringAnsi(ptrResult.COMPort),
                        InstanceID = Marshal.PtrToStringAnsi(ptrResult.InstanceID),
                        PortFriendly = Marshal.PtrToStringAnsi(ptrResult.FriendlyName),
                        BusReportedDeviceDesc = Marshal.PtrToStringAnsi(ptrResult.BusReportedDeviceDesc),
                        DeviceDescription = Marshal.PtrToStringAnsi(ptrResult.DeviceDescription),
                        IsABPI = Marshal.PtrToStringAnsi(ptrResult.BusReportedDeviceDesc)?.ToLower() == "abpi-20"
                    };
                }
            }

            // Runs whether or not the fill succeeded, so every string must be copied into managed
            // memory before this call.
            freeComPorts(ref deviceData);
            return comPort;
        }
    }
}
