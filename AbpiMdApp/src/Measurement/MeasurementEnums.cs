/*
 * Measurement kinds (BP is 1, ABI is 3) and which arm was measured.
 */
namespace AbpiMdApp.Measurement
{
    public enum MeasurementType
    {
        BP = 1,
        ABI = 3
    }

    public enum MeasuredArm
    {
        Right = 1,
        Left = 2
    }
}
