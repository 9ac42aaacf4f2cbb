/*
 * Copies the seven values of a parsed results packet (Sys, Dia, Map, Amp, HR, MaxIdx and Error)
 * into a plain settable model that the measurement keeps after the packet is parsed.
 */
using AbpiMdApp.Connectivity.Models;


namespace AbpiMdApp.Measurement
{
    public class MeasurementResults
    {
        public float Sys { get; set; }
        public float Dia { get; set; }
        public float Map { get; set; }
        public float Amp { get; set; }
        public int HR { get; set; }
        public int MaxIdx { get; set; }
        public int Error { get; set; }

        public MeasurementResults(MeasurementResultsPackage package)
        {
            Sys = package.Sys;
            Dia = package.Dia;
            Map = package.Map;
            Amp = package.Amp;
            HR = package.HR;
            MaxIdx = package.MaxIdx;
            Error = package.Error;
        }
    }
}
