/*
 * Report template kind; zero is Default, so unset values read Default.
 */
namespace TankTest.Common.Enums
{
    public enum ReportTemplateType
    {
        Default = 0,
        Custom = 1
    }
}
