using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class UserConfigMap : ClassMap<UserConfig>
    {
        public UserConfigMap()
        {
            // One row per tree node; the id is assigned by the caller, not generated.
            Table("tbl_user_config");
            // node_id ist hier kein autoincrement, weil es aus der Baumstruktur bekannt ist.
            Id(x => x.Id, "node_id").CustomSqlType("INTEGER").GeneratedBy.Assigned(); 
            Map(x => x.WindowsUser, "windows_user");
            Map(x => x.UICulture, "ui_culture");
            Map(x => x.NextReportNum, "next_report_num").CustomSqlType("INTEGER");
        }
    }
}
