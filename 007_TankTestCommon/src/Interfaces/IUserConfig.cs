/*
 * Settings keyed by Windows domain and user: UI culture and next report number.
 */
namespace TankTest.Common.Interfaces
{
    public interface IUserConfig
    {
        int Id { get; set; }
        string WindowsDomain { get; set; }
        string WindowsUser { get; set; }
        string UICulture { get; set; }
        int NextReportNum { get; set; }
    }
}
