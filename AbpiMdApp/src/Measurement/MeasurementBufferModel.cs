/*
 * Assembles one measurement from a stream of device packets. Each ProcessData call reads the
 * packet's epoch and number from fixed offsets and counts the packet. It then routes the payload
 * by its type byte into results, waveform byte lists, patient fields or measurement settings. The
 * first nonzero epoch fixes the measurement date. When the count of received packets equals
 * TotalPackages, which a MeasurementCount packet sets, CompleteMeasurement decodes the collected
 * waveform bytes into 16-bit samples.
 */
using AbpiMdApp.Connectivity.Models;

using System;
using System.Collections.Generic;
using System.Linq;

namespace AbpiMdApp.Measurement
{
    public class MeasurementBufferModel
    {
        public MeasurementType MeasurementType { get; set; }
        public DateTime MeasurementDate { get; set; }
        public MeasuredArm ArmUsed { get; set; }
        public string Comment { get; set; }
        public int Epoch { get; set; }
        public bool IsGdtRequest { get; set; }
        public MeasurementResults ArmResults { get; set; }
        public MeasurementResults LeftLegResults { get; set; }
        public MeasurementResults RightLegResults { get; set; }
        public MeasurementResults SmartArmLeftResults { get; set; }
        public MeasurementResults SmartArmRightResults { get; set; }
        /// <summary>
        /// Waveform bytes accumulate across packets in arrival order and become samples only in
        /// CompleteMeasurement.
        /// </summary>
        public List<byte> ArmWaveformsBytes { get; set; } = new List<byte>();
        public List<byte> LeftLegWaveformsBytes { get; set; } = new List<byte>();
        public List<byte> RightLegWaveformsBytes { get; set; } = new List<byte>();
        public int FirstWfPacketNo { get; set; } = -1;
        public int CurrentWfPacketNo { get; set; }
        /// <summary>
        /// -1 until the first packet is processed, then the number of the latest packet.
        /// </summary>
        public int CurrentPacketNo { get; set; } = -1;

        /// <summary>
        /// Null until CompleteMeasurement finds bytes for that limb; each entry is one 16-bit
        /// sample.
        /// </summary>
        public short[] ArmWaveforms { get; set; }
        public short[] LeftLegWaveforms { get; set; }
        public short[] RightLegWaveforms { get; set; }

        public string PatientFirstName { get; set; }
        public string PatientLastName { get; set; }
        public int PatientGender { get; set; }
        public DateTime PatientBirthDate { get; set; }
        public string PatientPID { get; set; }
        public string PatientUID { get; set; }

        /// <summary>
        /// Zero until a MeasurementCount packet arrives. While it is zero the completion check
        /// cannot match, because at least one packet has been counted.
        /// </summary>
        public int TotalPackages { get; set; }
        public int PackagesReceived { get; set; }
        public string HexEpoch { get; set; }

        public string HexPackageNo { get; set; }

        public bool IsSaved { get; set; }

        public void ProcessData(byte[] buffer)
        {
            // Extract metadata
            HexEpoch = BitConverter.ToString(buffer.Skip(3).Take(4).ToArray()).Replace("-", " ");
            // Bytes 3 to 6 hold the epoch and bytes 7 to 10 the packet number. Both are also kept
            // as spaced hex text; for example, bytes 01 00 00 00 become "01 00 00 00".
            HexPackageNo = BitConverter.ToString(buffer.Skip(7).Take(4).ToArray()).Replace("-", " ");

            // Read in machine byte order, little-endian on x86 and x64; for example, bytes 05 00
            // 00 00 give packet 5.
            var packageNo = BitConverter.ToInt32(buffer.Skip(7).Take(4).ToArray(), 0);
            CurrentPacketNo = packageNo;
            // Counted before the type is known, so every packet, including unhandled types, moves
            // the count toward TotalPackages.
            PackagesReceived++;

            // Extract epoch time
            var epoch = BitConverter.ToInt32(buffer.Skip(3).Take(4).ToArray(), 0);

            // Only the first packet with a nonzero epoch sets Epoch and MeasurementDate; later
            // epochs are read but not stored.
            if (Epoch == 0)
            {
                Epoch = epoch;
                MeasurementDate = TimeZoneInfo.ConvertTime(Extensions.UnixTimeStampToDateTime(Epoch), TimeZoneInfo.Utc);
            }

            // Parse type
            var packageType = (PackageType)buffer[1];
            switch (packageType)
            {
                case PackageType.MeasurementArmResults:
                    var armResults = new MeasurementResultsPackage(buffer);
                    ArmResults = new MeasurementResults(armResults);
                    break;
                case PackageType.MeasurementLeftLegResults:
                    var legLeftResults = new MeasurementResultsPackage(buffer);
                    LeftLegResults = new MeasurementResults(legLeftResults);
                    break;
                case PackageType.MeasurementRightLegResults:
                    var legRightResults = new MeasurementResultsPackage(buffer);
                    RightLegResults = new MeasurementResults(legRightResults);
                    break;
                case PackageType.MeasurementArmWaveforms:
                    var armWaveforms = new MeasurementWaveformsPackage(buffer);
                    // Each waveform packet appends to its limb's list, so arrival order decides
                    // sample order.
                    ArmWaveformsBytes.AddRange(armWaveforms.WaveformsBytes);
                    break;
                case PackageType.MeasurementLeftLegWaveforms:
                    var legLeftWaveforms = new MeasurementWaveformsPackage(buffer);
                    LeftLegWaveformsBytes.AddRange(legLeftWaveforms.WaveformsBytes);
                    break;
                case PackageType.MeasurementRightLegWaveforms:
                    var legRightWaveforms = new MeasurementWaveformsPackage(buffer);
                    RightLegWaveformsBytes.AddRange(legRightWaveforms.WaveformsBytes);
                    break;
                case PackageType.PatientName:
                    var patientName = new StringValuePackage(buffer);
                    PatientFirstName = patientName.Value;
                    break;
                case PackageType.PatientSurname:
                    var patientSurname = new StringValuePackage(buffer);
                    PatientLastName = patientSurname.Value;
                    break;
                case PackageType.PatientPID:
                    var patientPID = new StringValuePackage(buffer);
                    PatientPID = patientPID.Value;
                    break;
                case PackageType.PatientUID:
                    // A UID packet that fails to parse is ignored and leaves PatientUID as it was.
                    try
                    {
                        var patientUID = new GuidValuePackage(buffer);
                        PatientUID = patientUID.Value.ToString();
                    }
                    catch (Exception ex)
                    {

                    }
                    break;
                case PackageType.PatientSex:
                    var patientSex = new GenderValuePackage(buffer);
                    PatientGender = patientSex.Value;
                    break;
                case PackageType.PatientBirthDate:
                    var patientBirthDate = new BirthDatePackage(buffer);
                    PatientBirthDate = patientBirthDate.BirthDate;
                    break;
                case PackageType.MeasurementCount:
                    var totalPackage = new IntValuePackage(buffer);
                    TotalPackages = totalPackage.Value;
                    break;
                case PackageType.MeasurementType:
                    var measurementType = new IntValuePackage(buffer);
                    MeasurementType = (MeasurementType)measurementType.Value;
                    break;
                case PackageType.MeasurementComment:
                    var measurementComment = new StringValuePackage(buffer);
                    // Comment packets are concatenated, so one comment can span several packets.
                    // Appending to a null Comment starts from an empty string.
                    Comment += measurementComment.Value;
                    break;
                case PackageType.MeasurementArmUsed:
                    var measurementArmUsed = new IntValuePackage(buffer);
                    ArmUsed = (MeasuredArm)measurementArmUsed.Value;
                    break;
                case PackageType.GDTRequest:
                    var gdtRequestPackage = new GdtRequestPackage(buffer);
                    IsGdtRequest = Convert.ToBoolean(gdtRequestPackage.IsGDTRequest);
                    break;
                case PackageType.SmartArmLeft:
                    var smartArmLeft = new MeasurementResultsPackage(buffer);
                    SmartArmLeftResults = new MeasurementResults(smartArmLeft);
                    break;
                case PackageType.SmartArmRight:
                    var smartArmRight = new MeasurementResultsPackage(buffer);
                    SmartArmRightResults = new MeasurementResults(smartArmRight);
                    break;
                default:
                    break;
            }

            // Checked after each packet; completion runs only when the received count exactly
            // equals TotalPackages, and the check does not fire again once the count has passed
            // it.
            if (PackagesReceived == TotalPackages)
            {
                CompleteMeasurement();
            }
        }

        /// <summary>
        /// Public, so a caller can also decode the waveforms without the count check. Each call
        /// rebuilds the arrays from all bytes collected so far.
        /// </summary>
        public void CompleteMeasurement()
        {

            if (ArmWaveformsBytes.Any())
            {
                // Bytes are grouped in pairs by index / 2, and each pair is read as one sample;
                // for example, 10 00 FF FF gives 16 and -1. An odd final byte forms a one-byte
                // group, which ToInt16 rejects with an exception, so the byte count must be even.
                ArmWaveforms = ArmWaveformsBytes
                   .Select((s, i) => new { Value = s, Index = i })
                   .GroupBy(x => x.Index / 2)
                   .Select(g => BitConverter.ToInt16(g.Select(x => x.Value).ToArray(), 0))
                   .ToArray();
            }

            if (LeftLegWaveformsBytes.Any())
            {
                // Same pairing as for the arm data, applied to the left leg bytes.
                LeftLegWaveforms = LeftLegWaveformsBytes
                    .Select((s, i) => new { Value = s, Index = i })
                    .GroupBy(x => x.Index / 2)
                    .Select(g => BitConverter.ToInt16(g.Select(x => x.Value).ToArray(), 0))
                    .ToArray();
            }

            if (RightLegWaveformsBytes.Any())
            {
                // Same pairing as for the arm data, applied to the right leg bytes.
                RightLegWaveforms = RightLegWaveformsBytes
                .Select((s, i) => new { Value = s, Index = i })
                .GroupBy(x => x.Index / 2)
                .Select(g => BitConverter.ToInt16(g.Select(x => x.Value).ToArray(), 0))
                .ToArray();
            }
        }
    }
}
