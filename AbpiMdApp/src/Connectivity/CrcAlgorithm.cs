/*
 * Computes and checks CRC-32 values in the form the STM32 CRC unit produces: polynomial
 * 0x04C11DB7, start value 0xFFFFFFFF, most significant bit first and no final XOR. Whole 32-bit
 * words are fed little-endian through Crc32Slow, and any trailing bytes go through Crc32Byte one
 * at a time. IsCrcValid compares the result with the last four bytes of a frame.
 */
using System;
using System.Linq;
using System.Text;

namespace AbpiMdApp.Connectivity
{
    public class CrcAlgorithm
    {
        /// <summary>
        /// This function generates the CRC32 checksum of the array "data[]"
        /// using the same algorithm as the STM32F0 micro-controller.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] Crc32Stm32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            var len = data.Length;
            int i = 0;
            for (; i + 4 <= len; i += 4)
            {
                // Bytes i to i+3 form one little-endian word; for example 01 02 03 04 becomes
                // 0x04030201 before it is mixed in.
                crc = Crc32Slow(crc, ((uint)data[i + 3] << 24) + ((uint)data[i + 2] << 16) + ((uint)data[i + 1] << 8) + ((uint)data[i]));
            }

            // shift the remaining bytes in
            for (; i < len; i++)
            {
                crc = Crc32Byte(crc, data[i]);
            }

            // BitConverter emits the bytes in machine order, which is little-endian on x86 and
            // x64. IsCrcValid compares the frame trailer in that same order.
            return BitConverter.GetBytes(crc);
        }

        public static uint Crc32Slow(uint crc, uint data)
        {
            crc = crc ^ data;

            for (int i = 0; i < 32; i++)
            {
                if ((crc & 0x80000000) != 0)
                    crc = ((crc << 1) & 0xFFFFFFFF) ^ 0x04C11DB7; // Polynomial used in STM32
                else
                    crc = ((crc << 1) & 0xFFFFFFFF);
            }

            return crc;
        }

        public static bool IsCrcValid(byte[] data)
        {
            // Frames shorter than four bytes make these counts negative. The computed CRC is then
            // four 0xFF bytes while the trailer holds fewer than four bytes, so the check returns
            // false.
            var crc = Crc32Stm32(data.Take(data.Length - 4).ToArray());
            var receivedCrc = data.Skip(data.Length - 4).Take(4).ToArray();
            return crc.SequenceEqual(receivedCrc);
        }

        private static uint Crc32Byte(uint crc, byte data)
        {
            // The byte is moved into the top eight bits, so eight shift steps process it most
            // significant bit first, as Crc32Slow does for a word.
            crc = crc ^ (uint)(data << 24);

            for (int i = 0; i < 8; i++)
            {
                if ((crc & 0x80000000) != 0)
                    crc = ((crc << 1) & 0xFFFFFFFF) ^ 0x04C11DB7; // Polynomial used in STM32
                else
                    crc = ((crc << 1) & 0xFFFFFFFF);
            }

            return crc;
        }
    }
}
