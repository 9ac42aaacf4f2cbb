/*
 * Four report kinds: left or right arm, each with or without ABI.
 */
namespace AbpiMdApp.Report
{
    public enum ReportMeasurementType
    {
        LeftArmAbi,
        RightArmAbi,
        LeftArm,
        RightArm
    }
}
