using FENLENEX;

namespace AbpiMdApp.Rockey
{
    public static class Constants
    {
        /// <summary>
        /// Command codes are not in numeric order: RY_READ_USERID is 10 and sits after
        /// RY_SET_MODULE (11), and 9 is not used. Values have to match the dongle's native
        /// interface, so entries can't be renumbered.
        /// </summary>
        public enum Ry4Cmd : ushort
        {
            RY_FIND = 1, // Find one or more Rockey4 being plugged int
            RY_FIND_NEXT = 2, // Find next Rockey4
            RY_OPEN = 3, // Open Specified Rockey4 for sequent access
            RY_CLOSE = 4, // Close specified Rockey4 if not closed yet
            RY_READ = 5, // Read data from specified addr of user data area
            RY_WRITE = 6, // Write data to specified addr of user data area
            RY_RANDOM = 7, // Get one random
            RY_SEED = 8, // Using seed to calculate by specified algorithm
            RY_SET_MODULE = 11, // Set which RY4_CALC module asscoiated with this Rockey4
            RY_READ_USERID = 10, // Read User ID of specified Rockey4
            RY_CHECK_MODULE = 12 // Check whether RY4_CALC module been set
            ,
            RY_WRITE_ARITHMETIC = 13, // Write arithmetic table to 16 table of RY4_CALC function
            RY_CALCULATE1 = 14, // Make double arithmetic with 4 indexes
            RY_CALCULATE2 = 15, // Make double arithmetic with 7 indexes
            RY_CALCULATE3 = 16 // Make double arithmetic with 12 indexes

        }

        /// <summary>
        /// Native dongle return codes. Every error shares the 0x8030 high word, with the low word
        /// numbering the error, so the values have to be kept exact and can't be renumbered.
        /// </summary>
        public enum Ry4ErrCode : uint
        {
            //  System Error Code
            ERR_SUCCESS = 0x0000, // Operation successful
            ERR_NO_PARALLEL_PORT = 0x80300001, // Can't find specified Rockey4 device
            ERR_NO_DRIVER = 0x80300002, // Can't find device driver
            ERR_NO_ROCKEY = 0x80300003, // Can't Find Rockey4 or it's already removed
            ERR_INVALID_PASSWORD = 0x80300004, // Wrong password when using Read or Write commands
            ERR_INVALID_PASSWORD_OR_ID = 0x80300005, // Wrong user ID or password,
            ERR_SETID = 0x80300006, // Open device succeed, but can't read or check data area
            ERR_INVALID_ADDR_OR_SIZE = 0x80300007, // Read or write data with invalid addr or size, or using wrong handle( such as the one already closed)
            ERR_UNKNOWN_COMMAND = 0x80300008, // Unknown command
            ERR_NOTBELEVEL3 = 0x80300009, // RY4_CALC, RY4_WRITEARI, RY4_CAL1, RY4_CAL2, RY4_CAL3 can only process Rockey4 with level 3
            ERR_READ = 0x8030000A, // Read Rockey4 error
            ERR_WRITE = 0x8030000B, // Write Rockey4 error
            ERR_RANDOM = 0x8030000C, // Get random error
            ERR_SEED = 0x8030000D, // Get seed error
            ERR_CALCULATE = 0x8030000E, // Calculate error

            ERR_NO_OPEN = 0x8030000F, // No space to saving opened handle
            ERR_OPEN_OVERFLOW = 0x80300010, // Open device handle overflow
            ERR_NOMORE = 0x80300011, // find device complete, doesn't find any device
            ERR_NEED_FIND = 0x80300012, // No device find before RY4_FIND_NEXT interface
            ERR_DECREASE = 0x80300013, // Decrease execution fail(can only use w command to write Rockey4)
            ERR_AR_BADCOMMAND = 0x80300014, // Arithmetic command sequence error
            /// <summary>
            /// The ERR_AR codes have no description here; they follow ERR_AR_BADCOMMAND as further
            /// arithmetic table errors.
            /// </summary>
            ERR_AR_UNKNOWN_OPCODE = 0x80300015,
            ERR_AR_WRONGBEGIN = 0x80300016,
            ERR_AR_WRONG_END = 0x80300017,
            ERR_AR_VALUEOVERFLOW = 0x80300018,
            ERR_UNKNOWN = 0x8030FFFF, // Unknown error
            /// <summary>
            /// ERR_RECEIVE_NULL and ERR_PRNPORT_BUSY start a separate range at 0x0100 and lie
            /// beyond the gap up to ERR_UNKNOWN.
            /// </summary>
            ERR_RECEIVE_NULL = 0x80300100, // Rockey hasn't return any message, please check the calling in the code
            ERR_PRNPORT_BUSY = 0x80300101, // Printer port is busy

        }
    }
}
