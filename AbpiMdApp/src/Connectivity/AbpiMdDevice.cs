/*
 * Holds the serial number and version details of one connected device and raises PropertyChanged
 * when any of these four change, so WPF bindings refresh. UpdateProperties copies values from a
 * device-ID package and a device-details package. Either package may be null, and its fields are
 * then left as they were. Wave and SerialPort are plain storage and raise no notification.
 */
using AbpiMdApp.Connectivity.Models;

using System;
using System.ComponentModel;
using System.Windows;

namespace AbpiMdApp.Connectivity
{
    public class AbpiMdDevice : INotifyPropertyChanged
    {
        private string _serialNumber;
        /// <summary>
        /// Firmware and GUI versions start at 0.0.0 rather than null, so a bound view shows a
        /// version before any details package arrives.
        /// </summary>
        private Version _fwVersion = new Version(0, 0, 0);
        private Version _guiVersion = new Version(0, 0, 0);
        private string _hwVersion;

        public event PropertyChangedEventHandler PropertyChanged;

        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                // The event is raised on every assignment, even when the new value equals the old
                // one.
                _serialNumber = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SerialNumber"));
            }
        }

        public Version FirmwareVersion
        {
            get
            {
                return _fwVersion;
            }
            set
            {
                _fwVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FirmwareVersion"));
            }
        }

        public Version GuiVersion
        {
            get
            {
                return _guiVersion;
            }
            set
            {
                _guiVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GuiVersion"));
            }
        }

        public string HardwareVersion
        {
            get
            {
                return _hwVersion;
            }
            set
            {
                _hwVersion = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("HardwareVersion"));
            }
        }
        bool wave;
        /// <summary>
        /// Setting Wave raises no PropertyChanged, so bound controls do not update from it on their
        /// own.
        /// </summary>
        public bool Wave
        {
            get
            {
                return wave;
            }
            set
            {
                wave = value;
            }
        }

        public string SerialPort { get; set; }

        /// <summary>
        /// Each null argument is skipped on its own, so a caller can pass only the package it has.
        /// Each assigned property raises its own change notification.
        /// </summary>
        public void UpdateProperties(DeviceDetailsPackage deviceDetails, DeviceIDPackage deviceId)
        {
            if (deviceId != null)
            {
                SerialNumber = deviceId.SerialNumber;
            }
            if (deviceDetails != null)
            {
                FirmwareVersion = deviceDetails.FirmwareVersion;
                GuiVersion = deviceDetails.GuiVersion;
                HardwareVersion = deviceDetails.HardwareVersion;
            }
        }
    }
}
