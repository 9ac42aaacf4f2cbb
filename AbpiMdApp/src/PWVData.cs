/*
 * Pulse wave velocity results for a measurement, serializable both by the binary formatter and by
 * protobuf-net, raising PropertyChanged on every write. All values are nullable, so a missing
 * reading stays distinct from zero.
 */
using OxyPlot;
using System;
using System.ComponentModel;

namespace AbpiMdApp
{
    /// <summary>
    /// Holds the pulse wave velocity data of a measurement.
    /// </summary>
    [Serializable, ProtoBuf.ProtoContract()]
    public class PWVData : INotifyPropertyChanged
    {
        #region Private Members

        private double? height;
        private double? _PWVDistance;
        private double? _PWVValue;
        private double? _baPWVValue;
        private double? arterialAge;


        #endregion

        #region Public Members
        /// <summary>
        /// Protobuf field numbers 2 to 6 identify these values in stored data, so changing or
        /// reusing a number would misread data already saved.
        /// </summary>
        [ProtoBuf.ProtoMember(2, IsRequired = false)]
        public double? Height
        {
            get { return height; }
            set
            {
                height = value;
                NotifyPropertyChanged("Height");
                // HasValidRequiredInputs is computed from Height, so a height change must also
                // announce it for bindings to re-read it.
                NotifyPropertyChanged("HasValidRequiredInputs");
            }

        } // in cm
        [ProtoBuf.ProtoMember(3, IsRequired = false)]
        public double? PWVDistance
        {
            get { return _PWVDistance; }
            set
            {
                _PWVDistance = value;
                NotifyPropertyChanged("PWVDistance");
            }
        } // in cm
        [ProtoBuf.ProtoMember(4, IsRequired = false)]
        public double? PWVValue
        {
            get { return _PWVValue; }
            set
            {
                _PWVValue = value;
                NotifyPropertyChanged("PWVValue");
            }
        } // in m/s
        [ProtoBuf.ProtoMember(5, IsRequired = false)]
        public double? baPWVValue
        {
            get { return _baPWVValue; }
            set
            {
                _baPWVValue = value;
                NotifyPropertyChanged("baPWVValue");
            }
        } // in m/s

        [ProtoBuf.ProtoMember(6, IsRequired = false)]
        public double? ArterialAge
        {
            get { return arterialAge; }
            set
            {
                arterialAge = value;
                NotifyPropertyChanged("ArterialAge");
            }
        } // in years

        #endregion

        #region Public Properties

        public bool HasValidRequiredInputs
        {
            // Only a height strictly between 20 and 250 cm passes: 170 is valid, while 20, 250 and
            // null are not.
            get { return Height.HasValue && Height > 20 && Height < 250; }
        }

        /// <summary>
        /// True once a PWV value is set, even if it is zero; a baPWVValue alone does not count.
        /// </summary>
        public bool HasValue { get => _PWVValue.HasValue; }
        #endregion

        #region Notify Property Changed Event

        /// <summary>
        /// The event's backing field is excluded from binary serialization, so subscribers are not
        /// serialized along with the data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters call this even when the new value equals the old one.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
