/*
 * Maps DynamicMeasurement across two tables, tbl_tran_measur_ultraextended and
 * tbl_trans_wavefiles, linked on mes_id. Unlike the other measurement maps, it has no sample rate
 * column. DynamicMeasurementMapGARRALIA340 maps the same class, and NHibernate accepts only one
 * mapping per class in a configuration.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class DynamicMeasurementMap : ClassMap<DynamicMeasurement>
    {
        public DynamicMeasurementMap()
        {
            Table("tbl_tran_measur_ultraextended");
            Id(x => x.Id, "mes_id").CustomSqlType("INTEGER").GeneratedBy.Native(); ;
            Map(x => x.TreeNodeId, "node_id").CustomSqlType("INTEGER");
            Map(x => x.SensorSoftId, "mes_softid").CustomSqlType("TEXT");
            Map(x => x.Rms, "mes_rms").CustomSqlType("FLOAT");
            Map(x => x.MaxRms, "mes_peak").CustomSqlType("FLOAT");
            Map(x => x.Amplification, "mes_sensivity").CustomSqlType("INTEGER");
            Map(x => x.Filter, "mes_filter").CustomSqlType("INTEGER");
            Map(x => x.Mixer, "mes_mixer").CustomSqlType("INTEGER");
            Map(x => x.RecordedOn, "mes_datetime").CustomSqlType("DATETIME");
            Map(x => x.SensorSerialNr, "mes_senserial").CustomSqlType("INTEGER");
            Map(x => x.DeviceSerialNr, "mes_instserial").CustomSqlType("INTEGER");
            Map(x => x.SensorCalibrationDate, "mes_senlcdate").CustomSqlType("DATETIME");
            Map(x => x.EquipmentCalibrationDate, "mes_inslcdate").CustomSqlType("DATETIME");
            Map(x => x.PeakRms, "mes_realpeak").CustomSqlType("FLOAT");
            Map(x => x.DurationInSeconds, "mes_recordtime").CustomSqlType("INTEGER");
            // FilePath comes from the wavefiles row with the same mes_id, so Id 5 reads wave_name
            // from the row with mes_id 5. The join is inner by default: a measurement without such
            // a row is not loaded, and saving also writes that row.
            Join("tbl_trans_wavefiles", w =>
            {
                w.KeyColumn("mes_id");
                w.Map(prop => prop.FilePath).Column("wave_name");
            });
        }
    }
}
