/*
 * Splits a received frame into Type, DataSize and Data. The frame is laid out as start byte, type
 * byte, length byte, payload, end byte. Derived classes then parse Data further in their own
 * constructors.
 */
using System.Linq;

namespace AbpiMdApp.Connectivity.Models
{
    public class AbpiPackage
    {
        public static readonly byte START_BYTE = 0xB5;
        public static readonly byte END_BYTE = 0xA9;

        public PackageType Type { get; set; }
        public int DataSize { get; set; }
        public byte[] Data { get; set; }

        public AbpiPackage(byte[] buffer)
        {
            // A null or empty buffer leaves Type at its default, DataSize at zero and Data null.
            if (buffer == null || !buffer.Any())
                return;

            Type = (PackageType)buffer[1];
            DataSize = buffer[2];
            Data = buffer.Skip(3) // Start+Type+DataLen => skip 3 bytes;
                .Take(DataSize) // data
                .ToArray();
        }

        public static bool IsTypeOfMeasurementPackage(PackageType type)
        {
            // Any type byte of 0xE0 or above counts as measurement data.
            return (byte)type >= 0xE0;
        }
    }
}
