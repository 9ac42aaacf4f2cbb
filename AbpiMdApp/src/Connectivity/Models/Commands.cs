/*
 * Builds outgoing frames. Create puts the payload between a start byte, a type byte and a one-byte
 * length, and an end byte, so a frame is four bytes longer than its payload. Command frames carry
 * ASCII text ending in CR LF, and firmware frames carry raw bytes.
 */
using System;
using System.Text;

namespace AbpiMdApp.Connectivity.Models
{
    public class CommandPackage : AbpiPackage
    {
        public string Command { get; set; }
        public CommandPackage(byte[] buffer) : base(buffer)
        {
        }

        public static byte[] Create(string command)
        {
            // "STOP" becomes "STOP\r\n", which is six bytes, so the frame is 10 bytes long with
            // 0x06 as its length byte.
            command += "\r\n";
            byte[] dataBytesArray = Encoding.ASCII.GetBytes(command);
            var dataSize = dataBytesArray.Length;

            var bytes = new byte[dataSize + 4];
            bytes[0] = START_BYTE;
            bytes[1] = Convert.ToByte(PackageType.Command);
            // Convert.ToByte throws OverflowException above 255, so a payload longer than 255
            // bytes cannot be framed.
            bytes[2] = Convert.ToByte(dataSize);

            int i = 0;
            for (; i < dataSize; i++)
            {
                bytes[i + 3] = dataBytesArray[i];
            }

            // After the loop, i equals dataSize, so the end byte lands in the last slot, at index
            // dataSize + 3.
            bytes[i + 3] = END_BYTE;
            return bytes;
        }
    }

    public class UpdateFilePackage : AbpiPackage
    {
        public UpdateFilePackage(byte[] buffer) : base(buffer)
        {
        }

        /// <summary>
        /// As with command frames, a piece longer than 255 bytes makes Convert.ToByte throw,
        /// because the length is a single byte.
        /// </summary>
        public static byte[] Create(byte[] data)
        {
            var dataSize = data.Length;

            var bytes = new byte[dataSize + 4];
            bytes[0] = START_BYTE;
            bytes[1] = Convert.ToByte(PackageType.Firmware);
            bytes[2] = Convert.ToByte(dataSize);

            int i = 0;
            for (; i < dataSize; i++)
            {
                bytes[i + 3] = data[i];
            }

            bytes[i + 3] = END_BYTE;
            return bytes;
        }
    }
}
