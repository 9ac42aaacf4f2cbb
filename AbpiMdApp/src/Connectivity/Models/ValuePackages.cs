using System;
using System.Linq;
using System.Text;

namespace AbpiMdApp.Connectivity.Models
{
    /// <summary>
    /// Cuff results (arm, legs, smart arm). Data: epoch (Int32) | packet number (Int32) | Sys, Dia, Map, Amp (Single each) |
    /// HR, MaxIdx, Error (Int32 each) | CRC (4 bytes); numbers little-endian.
    /// </summary>
    public class MeasurementResultsPackage : AbpiPackage
    {
        public float Sys { get; set; }
        public float Dia { get; set; }
        public float Map { get; set; }
        public float Amp { get; set; }
        public int HR { get; set; }
        public int MaxIdx { get; set; }
        public int Error { get; set; }

        public MeasurementResultsPackage(byte[] buffer) : base(buffer)
        {
            Sys = BitConverter.ToSingle(Data, 8);
            Dia = BitConverter.ToSingle(Data, 12);
            Map = BitConverter.ToSingle(Data, 16);
            Amp = BitConverter.ToSingle(Data, 20);
            HR = BitConverter.ToInt32(Data, 24);
            MaxIdx = BitConverter.ToInt32(Data, 28);
            Error = BitConverter.ToInt32(Data, 32);
        }
    }

    /// <summary>
    /// Patient name, surname, PID and measurement comment. Data: epoch (Int32) | packet number (Int32) |
    /// UTF-8 text, padded with zero bytes | CRC (4 bytes).
    /// </summary>
    public class StringValuePackage : AbpiPackage
    {
        public string Value { get; set; }

        public StringValuePackage(byte[] buffer) : base(buffer)
        {
            Value = Encoding.UTF8.GetString(Data.Skip(8).Take(DataSize - 12).Where(x => x != 0).ToArray());
        }
    }

    /// <summary>
    /// Number values: packet count, measurement type, arm used. Data: epoch (Int32) | packet number (Int32) |
    /// value (Int32) | CRC (4 bytes).
    /// </summary>
    public class IntValuePackage : AbpiPackage
    {
        public int Value { get; set; }

        public IntValuePackage(byte[] buffer) : base(buffer)
        {
            Value = BitConverter.ToInt32(Data, 8);
        }
    }

    /// <summary>
    /// Patient sex. Data: epoch (Int32) | packet number (Int32) | sex (Int32: 0 male, 1 female, 2 undefined) | CRC (4 bytes).
    /// </summary>
    public class GenderValuePackage : IntValuePackage
    {
        public GenderValuePackage(byte[] buffer) : base(buffer)
        {
        }
    }

    /// <summary>
    /// Whether the measurement answers a GDT request. Data: epoch (Int32) | packet number (Int32) | flag (Int32, 0 or 1) | CRC (4 bytes).
    /// </summary>
    public class GdtRequestPackage : AbpiPackage
    {
        public int IsGDTRequest { get; set; }

        public GdtRequestPackage(byte[] buffer) : base(buffer)
        {
            IsGDTRequest = BitConverter.ToInt32(Data, 8);
        }
    }

    /// <summary>
    /// Patient birth date. Data: epoch (Int32) | packet number (Int32) | birth date as Unix seconds at midnight UTC (Int32) | CRC (4 bytes).
    /// </summary>
    public class BirthDatePackage : AbpiPackage
    {
        public DateTime BirthDate { get; set; }

        public BirthDatePackage(byte[] buffer) : base(buffer)
        {
            BirthDate = new DateTime(1970, 1, 1).AddSeconds(BitConverter.ToInt32(Data, 8)).Date;
        }
    }
}
