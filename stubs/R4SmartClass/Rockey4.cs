// Stand-in for the Rockey4 dongle SDK (a device): no dongle is ever found, so every find answers
// ERR_NO_ROCKEY (0x80300003, as in the app's Rockey/Constants.cs) and nothing can be opened.
namespace R4SmartClass
{
    public class Rockey4
    {
        private const uint ErrNoRockey = 0x80300003;

        /// <summary>
        /// Looks for a plugged-in dongle; gives its hardware id on success.
        /// </summary>
        public uint Find(out uint hardwareId)
        {
            hardwareId = 0;
            return ErrNoRockey;
        }

        /// <summary>
        /// Opens the dongle of that hardware id; gives its handle on success.
        /// </summary>
        public uint Open(uint hardwareId, out ushort handle)
        {
            handle = 0;
            return ErrNoRockey;
        }

        public uint Close(ushort handle)
        {
            return ErrNoRockey;
        }
    }
}
