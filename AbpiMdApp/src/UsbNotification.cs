/*
 * Subscribes a window to device-interface notifications through one Win32 call: it fills the
 * filter structure, copies it into unmanaged memory, passes the pointer with the window handle and
 * frees the memory afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace AbpiMdApp
{
    /// <summary>
    /// Registers a window for USB device-interface arrival and removal, so that its window procedure receives
    /// WM_DEVICECHANGE with DBT_DEVICEARRIVAL and DBT_DEVICEREMOVECOMPLETE.
    /// </summary>
    public static class UsbNotification
    {
        /// <summary>
        /// The device-type code that marks the filter as a device-interface filter, so the call
        /// matches on ClassGuid.
        /// </summary>
        private const int DbtDevtypDeviceinterface = 5;
        /// <summary>
        /// Flag telling the call that the recipient is a window handle.
        /// </summary>
        private const int DeviceNotifyWindowHandle = 0;
        private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceinterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal short Name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var filter = new DevBroadcastDeviceinterface
            {
                DeviceType = DbtDevtypDeviceinterface,
                Reserved = 0,
                ClassGuid = GuidDevinterfaceUSBDevice,
                Name = 0
            };
            // Set after the other fields because it is the marshalled size of the whole structure,
            // which the filter declares for itself.
            filter.Size = Marshal.SizeOf(filter);

            IntPtr buffer = Marshal.AllocHGlobal(filter.Size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, true);
                RegisterDeviceNotification(windowHandle, buffer, DeviceNotifyWindowHandle);
            }
            finally
            {
                // Freed in finally, so the buffer is released even when the call throws.
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
