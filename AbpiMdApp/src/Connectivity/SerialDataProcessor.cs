/*
 * Rebuilds framed packets from a serial byte stream and passes each complete packet to the
 * HandleReceivedPackage callback. A packet begins with START_BYTE, carries its payload length at
 * index 2, is that length plus 4 bytes long, and must end with END_BYTE. In normal mode each
 * DataReceived chunk is parsed at once, and a partial packet is kept in _packageBuffer until later
 * chunks complete it. While StartWritingMeasurementBytes is true, chunks are queued under a lock
 * instead. A one-second DispatcherTimer, restarted by every chunk, then parses the whole batch
 * once the port has been quiet for a second.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

using AbpiMdApp.Connectivity.Models;

namespace AbpiMdApp.Connectivity
{
    public class SerialDataProcessor : IDisposable
    {
        private AbpiSerialPort _port;
        /// <summary>
        /// Persists across DataReceived events in normal mode, so a packet split over several reads
        /// is finished by later calls.
        /// </summary>
        private List<byte> _packageBuffer;
        /// <summary>
        /// Shared by the serial-port thread and the timer tick, so every add and drain is done
        /// under a lock on the list itself.
        /// </summary>
        private List<byte> _receivedMeasurementBytes;
        private System.Windows.Threading.DispatcherTimer _measurementBytesTimer;
        private int _itemsAddedToMeasurementBytesCollection;

        private bool _startWritingMeasurementBytes;

        public Action<byte[]> HandleReceivedPackage { get; }

        /// <summary>
        /// The setter restarts the countdown, so the tick comes one second after the last chunk
        /// rather than after the first.
        /// </summary>
        internal int ItemsAddedToMeasurementBytesCollection
        {
            get { return _itemsAddedToMeasurementBytesCollection; }
            set
            {
                _itemsAddedToMeasurementBytesCollection = value;

                if (_measurementBytesTimer.IsEnabled)
                    _measurementBytesTimer.Stop();

                _measurementBytesTimer.Start();
            }
        }

        /// <summary>
        /// Set from outside to divert incoming bytes into batch collection; the tick sets it back
        /// to false, so later bytes are parsed normally again.
        /// </summary>
        public bool StartWritingMeasurementBytes
        {
            get { return _startWritingMeasurementBytes; }
            set { _startWritingMeasurementBytes = value; }
        }

        void measurementBytesTimer_Tick(object sender, EventArgs e)
        {
            App.Log.Debug($"Started parsing received measurement data. {_receivedMeasurementBytes.Count} bytes received.");

            StartWritingMeasurementBytes = false;
            _measurementBytesTimer.Stop();

            App.Log.Debug("Stopped timer.");

            byte[] arrMeasurementBytes;
            // The serial-port thread adds to the list under the same lock.
            lock (_receivedMeasurementBytes)
            {
                // The snapshot and Clear happen under one lock, so no chunk can be added between
                // them and lost; parsing then runs outside the lock.
                arrMeasurementBytes = _receivedMeasurementBytes.ToArray();

                _receivedMeasurementBytes.Clear();
            }

            ProcessReceivedMeasurementsData(arrMeasurementBytes);
        }

        public SerialDataProcessor(AbpiSerialPort port, Action<byte[]> handleReceivedPackage)
        {
            HandleReceivedPackage = handleReceivedPackage;

            _packageBuffer = new List<byte>();
            _receivedMeasurementBytes = new List<byte>();

            InitializeSerialPort(port);

            _measurementBytesTimer = new System.Windows.Threading.DispatcherTimer();
            _measurementBytesTimer.Tick +=
                new System.EventHandler(measurementBytesTimer_Tick);
            // The interval is the quiet period that marks the end of a measurement transfer.
            _measurementBytesTimer.Interval = TimeSpan.FromSeconds(1);
            _measurementBytesTimer.IsEnabled = false;
        }

        /// <summary>
        /// Switches to a new port and leaves measurement mode; both buffers keep their contents.
        /// </summary>
        public void Reset(AbpiSerialPort port)
        {
            InitializeSerialPort(port);

            _measurementBytesTimer.Stop();
            StartWritingMeasurementBytes = false;
        }

        public void InitializeSerialPort(AbpiSerialPort port)
        {
            // Unhooking first keeps the handlers from staying on an old port, or being attached
            // twice when the same port is passed again.
            DetachSerialPort();
            _port = port;
            _port.DataReceived += SerialPortDataReceived;
            _port.ErrorReceived += SerialPortErrorReceived;
        }

        private void DetachSerialPort()
        {
            if (_port != null)
            {
                _port.DataReceived -= SerialPortDataReceived;
                _port.ErrorReceived -= SerialPortErrorReceived;
            }
        }

        private void SerialPortErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            App.Log.Debug($"Serial-port error received: {e.EventType}. Discarding the input buffer.");

            _port.DiscardInBuffer();
        }

        /// <summary>
        /// The port raises this event on a background thread; BytesToRead is read again after the
        /// guard to size the buffer.
        /// </summary>
        void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs ev)
        {
            try
            {
                if (_port.BytesToRead <= 0)
                    return;

                var bytesToRead = _port.BytesToRead;
                var data = new byte[bytesToRead];
                var itemsRead = _port.Read(data, 0, bytesToRead);

                if (StartWritingMeasurementBytes)
                {
                    lock (_receivedMeasurementBytes)
                    {
                        _receivedMeasurementBytes.AddRange(data);
                    }

                    ItemsAddedToMeasurementBytesCollection = itemsRead;
                }
                else
                    ProcessReceivedData(data);
            }
            catch (Exception e)
            {
                // Unread input and any partial packet are thrown away after a failure, and the next
                // packet is found by its start byte.
                _packageBuffer.Clear();
                _port.DiscardInBuffer();
                App.Log.Error("Error handling received data.", e);
            }
        }

        /// <summary>
        /// Parser state is local, so a packet cut off at the end of the batch is not carried over;
        /// its bytes are only counted in the log.
        /// </summary>
        void ProcessReceivedMeasurementsData(byte[] data)
        {
            var requiredLength = -1;
            var packageLength = 0;
            var lstCurrentBytes = new List<byte>();
            var packagesFound = 0;

            foreach (var b in data)
            {
                // Bytes outside a packet are skipped until a START_BYTE opens the next one.
                if (packageLength > 0 || b == AbpiPackage.START_BYTE)
                {
                    lstCurrentBytes.Add(b);

                    packageLength++;

                    // The length is read once, when the third byte arrives; until then the end
                    // checks below cannot match.
                    if (packageLength > 2 && requiredLength < 0)
                        requiredLength = lstCurrentBytes[2];

                    // Example: a length byte of 5 makes the packet 9 bytes long, so the 9th byte
                    // must be END_BYTE or the whole packet is dropped by the branch below.
                    if (requiredLength > -1 && packageLength == requiredLength + 4 && b == AbpiPackage.END_BYTE)
                    {
                        var receivedPackage = lstCurrentBytes.ToArray();

                        HandleReceivedPackage(receivedPackage);

                        packagesFound++;

                        lstCurrentBytes.Clear();
                        requiredLength = -1;
                        packageLength = 0;
                    }
                    else if (requiredLength > -1 && packageLength == requiredLength + 4)
                    {
                        // A lost or damaged byte: the packet does not end where its length says.
                        lstCurrentBytes.Clear();
                        requiredLength = -1;
                        packageLength = 0;
                    }
                }
            }

            App.Log.Debug($"Finished parsing history data. Bytes={data.Length} | Packets={packagesFound} | Incomplete bytes={lstCurrentBytes.Count}");
        }

        void ProcessReceivedData(byte[] data)
        {
            var requiredLength = -1;
            // Continues a packet left over from earlier calls; requiredLength restarts at -1 but
            // is read again from index 2 of the buffer once packageLength passes 2.
            var packageLength = _packageBuffer.Count;

            foreach (var b in data)
            {
                if (packageLength > 0 || b == AbpiPackage.START_BYTE)
                {
                    _packageBuffer.Add(b);

                    packageLength++;

                    if (packageLength > 2 && requiredLength < 0)
                        requiredLength = _packageBuffer[2];

                    if (requiredLength > -1 && packageLength == requiredLength + 4 && b == AbpiPackage.END_BYTE)
                    {
                        HandleReceivedPackage(_packageBuffer.ToArray());

                        _packageBuffer.Clear();

                        requiredLength = -1;
                        packageLength = 0;
                    }
                    else if (requiredLength > -1 && packageLength == requiredLength + 4)
                    {
                        // A lost or damaged byte: the packet does not end where its length says.
                        _packageBuffer.Clear();

                        requiredLength = -1;
                        packageLength = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Unhooks the port handlers so they no longer run on this instance, stops the timer so no
        /// batch is parsed later, and empties both buffers.
        /// </summary>
        public void Dispose()
        {
            App.Log.Debug("SerialDataProcessor is disposing.");

            DetachSerialPort();
            _measurementBytesTimer.Stop();

            if (_receivedMeasurementBytes != null && _receivedMeasurementBytes.Any())
                _receivedMeasurementBytes.Clear();

            if (_packageBuffer != null && _packageBuffer.Any())
                _packageBuffer.Clear();

            GC.SuppressFinalize(this);
        }
    }
}
