using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    /// <summary>
    /// Maps the table tbl_pc_information; PCInformationMapGARRALIA340 maps the same class to the table
    /// pc_information with one more column.
    /// </summary>
    public class PCInformationMap : ClassMap<PCInformation>
    {
        public PCInformationMap()
        {
            Table("tbl_pc_information");
            Id(x => x.Id, "pc_id").CustomSqlType("INTEGER").GeneratedBy.Native();
            Map(x => x.SoftwareMajor, "pc_software_major").CustomSqlType("INTEGER");
            Map(x => x.SoftwareMinor, "pc_software_minor").CustomSqlType("INTEGER");
            Map(x => x.SQLiteVersion, "pc_sqlite_version").CustomSqlType("INTEGER");
            Map(x => x.Spare, "spare").CustomSqlType("INTEGER");
            Map(x => x.SerialNumber, "serial_number").CustomSqlType("INTEGER");
            Map(x => x.DevDate, "dev_date").CustomSqlType("DATETIME");
        }
    }
}
