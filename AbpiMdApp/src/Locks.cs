using R4SmartClass;

namespace AbpiMdApp
{
    /// <summary>
    /// Licence checks for the features behind a dongle.
    /// </summary>
    public static class Locks
    {
        public enum LockType
        {
            PWV_USB
        }

        /// <summary>
        /// True only when the Rockey4 dongle is found and opened; it is closed again after the check.
        /// </summary>
        public static bool CheckCredentials(LockType lockType, object parameter = null)
        {
            var rockey = new Rockey4();
            if ((Rockey.Constants.Ry4ErrCode)rockey.Find(out uint hardwareId) != Rockey.Constants.Ry4ErrCode.ERR_SUCCESS)
            {
                return false;
            }
            if ((Rockey.Constants.Ry4ErrCode)rockey.Open(hardwareId, out ushort handle) != Rockey.Constants.Ry4ErrCode.ERR_SUCCESS)
            {
                return false;
            }
            rockey.Close(handle);
            return true;
        }
    }
}
