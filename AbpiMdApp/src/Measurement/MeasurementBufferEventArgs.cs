/*
 * Event data that carries one measurement buffer model to subscribers.
 */
using System;

namespace AbpiMdApp.Measurement
{
    public class MeasurementBufferEventArgs : EventArgs
    {
        public MeasurementBufferModel Measurement { get; set; }
    }
}
