/*
 * Maps DeviceInformation to tbl_device_information, with one column per property and a
 * database-generated dev_id key.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class DeviceInformationMap : ClassMap<DeviceInformation>
    {

            public DeviceInformationMap()
            {
                Table("tbl_device_information");
                // CustomSqlType only sets the column type NHibernate uses when it generates a
                // schema; values are still read and written by each property's .NET type.
                Id(x => x.Id, "dev_id").CustomSqlType("INTEGER").GeneratedBy.Native();
                Map(x => x.Firmware, "dev_firmware").CustomSqlType("INTEGER");
                Map(x => x.Fpga, "dev_fpga").CustomSqlType("INTEGER");
                Map(x => x.Kernel, "dev_kernel").CustomSqlType("INTEGER");
                Map(x => x.EquipmentNr, "dev_eqNr").CustomSqlType("INTEGER");
                Map(x => x.PcbNr, "dev_pcbNr").CustomSqlType("INTEGER");
                // pcbId and spare have no dev_ prefix, and these strings must match the table's
                // column names exactly as written.
                Map(x => x.PcbId, "pcbId").CustomSqlType("INTEGER");
                Map(x => x.Spare, "spare").CustomSqlType("INTEGER");
                Map(x => x.CalibrationDate, "dev_calibDate").CustomSqlType("DATETIME");
                Map(x => x.CreationDate, "dev_creationDate").CustomSqlType("DATETIME");
            }

    }

}
