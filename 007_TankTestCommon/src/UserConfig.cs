/*
 * Plain settable implementation of IUserConfig. UICulture is kept as a culture name string such as
 * "de-DE" rather than a CultureInfo, and XML output uses the namespace set on the type.
 */
using System.Xml.Serialization;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.vendor.example/common/schemas/tallalin/TankTest/UserConfig")]
    public class UserConfig : IUserConfig
    {
        public virtual int Id { get; set; }
        public virtual string WindowsDomain { get; set; }
        public virtual string WindowsUser { get; set; }
        public virtual string UICulture { get; set; }
        public virtual int NextReportNum { get; set; }
    }
}
