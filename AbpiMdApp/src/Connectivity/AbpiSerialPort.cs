/*
 * Serial port preset for the device link: 8 data bits, no parity, one stop bit, no handshake, DTR
 * and RTS raised, a 1 s write timeout, a 5 s read timeout, CRLF line ending, and DataReceived
 * raised from a single byte. The caller supplies the port name and baud rate.
 */
using AbpiMdApp.Connectivity.Models;

using System.IO.Ports;

namespace AbpiMdApp.Connectivity
{
    public class AbpiSerialPort : SerialPort
    {
        public AbpiSerialPort(string portName, int baudRate)
        {
            WriteTimeout = 1000;
            Handshake = Handshake.None;
            DtrEnable = true;
            RtsEnable = true;
            PortName = portName;
            BaudRate = baudRate;
            DataBits = 8;
            StopBits = StopBits.One;
            Parity = Parity.None;
            ReceivedBytesThreshold = 1;
            ReadTimeout = 5000;
            NewLine = "\r\n";
        }

        /// <summary>
        /// Sends the whole array from offset 0.
        /// </summary>
        public void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }
    }
}
