using System;

namespace AbpiMdApp.Measurement
{
    /// <summary>
    /// Carries a measurement that was received and stored.
    /// </summary>
    public class MeasurementEventArgs : EventArgs
    {
        public MeasurementData Measurement { get; set; }
    }
}
