/*
 * Parses measurement payloads that share one layout: a four-byte epoch, a four-byte packet number,
 * a body of DataSize minus 12 bytes, then a four-byte CRC. One package carries waveform bytes, and
 * the other carries a GUID sent as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AbpiMdApp.Connectivity.Models
{
    public class GuidValuePackage : AbpiPackage
    {
        #region Attributes
        public Int32 Epoch { get; set; }
        public Int32 PacketNumber { get; set; }
        public Guid Value { get; set; }
        public Byte[] CRC { get; set; }
        #endregion
        public GuidValuePackage(byte[] buffer) : base(buffer)
        {
            // Zero bytes in the body are dropped and each remaining byte becomes one character.
            // The body must therefore spell out a format that Guid accepts, such as 32 hex digits.
            var stringByteArray = string.Join("", Data.Skip(8).Take(DataSize - 12).Where(x => x != 0).Select(b => System.Text.Encoding.UTF8.GetString(new byte[] { b })));
            Value = new Guid(stringByteArray);
            CRC = Data.Skip(DataSize - 4).Take(4).ToArray();
        }
    }

    public class MeasurementWaveformsPackage : AbpiPackage
    {
        #region Attributes
        public Int32 Epoch { get; set; }
        public Int32 PacketNumber { get; set; }
        public List<Byte> WaveformsBytes { get; set; }
        public Byte[] CRC { get; set; }
        #endregion

        public MeasurementWaveformsPackage(Byte[] buffer) : base(buffer)
        {
            // BitConverter reads the bytes in the machine's byte order.
            Epoch = BitConverter.ToInt32(Data.Skip(0).Take(4).ToArray(), 0);
            PacketNumber = BitConverter.ToInt32(Data.Skip(4).Take(4).ToArray(), 0);
            // With DataSize 40, the body is Data[8..35], which is 28 bytes, and the CRC is
            // Data[36..39].
            WaveformsBytes = Data.Skip(8).Take(DataSize - 12).ToList();
            CRC = Data.Skip(DataSize - 4).Take(4).ToArray();

        }
    }
}
