namespace TankTest.Common.Enums
{
    /// <summary>
    /// Zero is Undefined, so an unset category reads as Undefined.
    /// </summary>
    public enum MeasurementCategory
    {
        Undefined = 0,
        MTTReference = 1,
        MTTTest = 2,
        MTTTestDetail = 3,
        Other = 4,
        // GARRALIA340 names of the stored mode values: the same rows as MTTReference / MTTTest
        Reference = MTTReference,
        DynamicPressure = MTTTest
    }
}
