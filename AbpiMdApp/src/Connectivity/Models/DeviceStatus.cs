namespace AbpiMdApp.Connectivity.Models
{
    /// <summary>
    /// Unknown is last, so adding a state before it shifts its value.
    /// </summary>
    public enum DeviceStatus
    {
        Idle,               // the device is awaiting command
        Measuring,          // the device is in the middle of a measurement
        BootloaderIdle,     // the device is in bootloader mode, awaiting update
        BootloaderUpdating, // the device is in bootloader mode, receiving update
        Unknown
    }
}
