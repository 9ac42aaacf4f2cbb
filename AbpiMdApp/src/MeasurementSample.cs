using System;
using ProtoBuf;

namespace AbpiMdApp
{
    /// <summary>
    /// One sample of the three cuffs' pressure waveforms.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class MeasurementSample
    {
        [ProtoMember(1)]
        public double BrachialPressure { get; set; }
        [ProtoMember(2)]
        public double LeftAnklePressure { get; set; }
        [ProtoMember(3)]
        public double RightAnklePressure { get; set; }
        /// <summary>
        /// The brachial cuff pressure before filtering.
        /// </summary>
        [ProtoMember(4)]
        public double RawBrachialPressure { get; set; }
    }
}
