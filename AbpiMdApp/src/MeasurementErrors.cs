/*
 * Error flags for a measurement, each on its own bit so several can be combined; for example,
 * NoOscillations | Underinflated is 1 + 4 = 5, and None (0) means no bit is set.
 */
using AbpiMdApp.Connectivity.Models;
using AbpiMdApp.Measurement;

namespace AbpiMdApp
{
    /// <summary>
    /// flags
    /// </summary>
    public enum MeasurementErrors
    {
        None = 0,
        NoOscillations = 1,
        AnomalyDetected = 1 << 1,
        Underinflated = 1 << 2,
        HeartRateError = 1 << 3,
        AbpiIndexError = 1 << 4,
        InflationError = 1 << 5,
        DeflationTooFast = 1 << 6,
        SystolicPressureError = 1 << 7,
        DiastolicPressureError = 1 << 8,
        MeanPressureError = 1 << 9,
        SpikeDetected = 1 << 10,
        MeasurementTerminated = 1 << 11,
    }
}
