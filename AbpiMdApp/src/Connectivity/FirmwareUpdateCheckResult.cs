using System.CodeDom;
using System.Linq;
using AbpiMdApp.Connectivity.Models;
using log4net;

namespace AbpiMdApp.Connectivity
{
    /// <summary>
    /// Taken from PWVMEasCheck.
    /// </summary>
    public enum FirmwareUpdateCheckResult
    {
        /// <summary>
        /// Values carry no explicit numbers, so inserting one shifts every later value.
        /// </summary>
        DeviceReady,    // chips are as needed or can be programmed
        Bootloader,     // bootloader is running, update is necesary
        CheckAlreadyInProgress,
        DeviceInfoUnavailable,
    }
}
