/*
 * Maps PCInformation to the pc_information table of the GARRALIA340 database, using the same
 * column names and SQL types as PCInformationMap plus pc_software_id. Ids come from the database's
 * native generator, so a new row gets its id when it is inserted.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class PCInformationMapGARRALIA340 : ClassMap<PCInformation>
    {
        public PCInformationMapGARRALIA340()
        {
            Table("pc_information");
            Id(x => x.Id, "pc_id").CustomSqlType("INTEGER").GeneratedBy.Native();
            // SoftwareID is mapped only here; the tbl_pc_information mapping does not persist it.
            Map(x => x.SoftwareID, "pc_software_id").CustomSqlType("INTEGER");
            Map(x => x.SoftwareMajor, "pc_software_major").CustomSqlType("INTEGER");
            Map(x => x.SoftwareMinor, "pc_software_minor").CustomSqlType("INTEGER");
            Map(x => x.SQLiteVersion, "pc_sqlite_version").CustomSqlType("INTEGER");
            Map(x => x.Spare, "spare").CustomSqlType("INTEGER");
            Map(x => x.SerialNumber, "serial_number").CustomSqlType("INTEGER");
            Map(x => x.DevDate, "dev_date").CustomSqlType("DATETIME");
        }
    }
}
