/*
 * Defines three enums: package kinds with explicit numbers grouped in ranges (0–5, 16–20, 80,
 * 224–229 for patient data, 240–253 for measurement data and more), outcomes of checking a
 * package, and codes for update responses.
 */
namespace AbpiMdApp.Connectivity.Models
{
    public enum PackageType
    {
        Command = 0,
        Notification = 1,
        Response = 2,
        EncryptionCheck = 3,
        Error = 4,
        Debug = 5,

        /// <summary>
        /// MainUnit through WcLegR take 16–20, so 6–15 have no name, and casting such a number
        /// gives a value that matches no member.
        /// </summary>
        MainUnit = 16,
        WcArmL = 17,
        WcArmR = 18,
        WcLegL = 19,
        WcLegR = 20,

        Firmware = 80,

        // Patient data
        PatientName = 224,
        PatientSurname = 225,
        PatientSex = 226,
        PatientBirthDate = 227,
        PatientPID = 228,
        PatientUID = 229,

        // Measurement data
        MeasurementCount = 240,
        MeasurementType = 241,
        MeasurementComment = 242,
        MeasurementEpoch = 243,
        MeasurementArmUsed = 244,
        MeasurementArmResults = 245,
        MeasurementLeftLegResults = 246,
        MeasurementRightLegResults = 247,
        MeasurementArmWaveforms = 248,
        MeasurementLeftLegWaveforms = 249,
        MeasurementRightLegWaveforms = 250,

        GDTRequest = 251,
        SmartArmLeft = 252,
        SmartArmRight = 253
    }

    /// <summary>
    /// Members are numbered implicitly, so NotFull is 0 and NoPackage is 4; adding a member in the
    /// middle would shift the numbers after it.
    /// </summary>
    public enum PackageStatus
    {
        NotFull,            // header has not reached fixed length yet
        Valid,              // package is valid
        Continue,           // package is valid but does not end with 0
        Error,              // package is definitely not valid
        NoPackage
    }


    public enum AbpiUpdateResponseCode
    {
        Ok,
        PacketNotProcessed,
        PacketAlreadySent,
        CrcIncorrect,
        NotInUpdateMode,
        WrongFirmwareModule,
        WrongFirmwareSize,
        WrongFirmwareStartAddress,
        WrongSoftwareNumber,
        WrongHardwareNumber,
        NoChipSelected,
        WrongChipSelected,
        EraseFailed,
        WriteFailed,
        VerifyFailed,
        /// <summary>
        /// Ok through VerifyFailed count up from 0 to 14; this member is pinned at 20, so 15–19
        /// have no name.
        /// </summary>
        FailedToStartProgramming = 20

    }
}
