/*
 * Kinds of report document, with zero as Undefined.
 */
namespace TankTest.Common.Enums
{
    public enum ReportDocumentType
    {
        Undefined = 0,
        TestResult = 1,
        Summary = 2
    }
}
