using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AbpiMdApp.Tests
{
    /// <summary>
    /// Builds packets as the device sends them: B5 | type | len | data | A9, where a measurement packet's data is
    /// epoch | packet number | payload | CRC. The CRC is CRC-32/MPEG-2 (polynomial 04C11DB7, start FFFFFFFF) fed each
    /// 32-bit little-endian word most significant byte first, then any trailing bytes, and sent little-endian.
    /// </summary>
    internal static class DevicePackets
    {
        public static byte[] Frame(byte type, byte[] data)
        {
            return new byte[] { 0xB5, type, (byte)data.Length }.Concat(data).Concat(new byte[] { 0xA9 }).ToArray();
        }

        public static byte[] Reply(string text)
        {
            return Frame(2, Encoding.ASCII.GetBytes(text));
        }

        public static byte[] MeasurementPacket(byte type, int epoch, int packetNo, byte[] payload)
        {
            var body = BitConverter.GetBytes(epoch).Concat(BitConverter.GetBytes(packetNo)).Concat(payload).ToArray();
            return Frame(type, body.Concat(Crc(body)).ToArray());
        }

        public static byte[] Ints(params int[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public static byte[] Shorts(params short[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public static byte[] Results(float sys, float dia, float map, float amp, int hr, int maxIdx, int error)
        {
            return new[] { sys, dia, map, amp }.SelectMany(BitConverter.GetBytes).Concat(Ints(hr, maxIdx, error)).ToArray();
        }

        public static byte[] Crc(byte[] data)
        {
            var order = new List<byte>();
            int whole = data.Length / 4 * 4;
            for (int i = 0; i < whole; i += 4)
            {
                order.AddRange(data.Skip(i).Take(4).Reverse());
            }
            order.AddRange(data.Skip(whole));

            uint crc = 0xFFFFFFFF;
            foreach (byte b in order)
            {
                crc ^= (uint)b << 24;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
                }
            }
            return BitConverter.GetBytes(crc);
        }
    }
}
