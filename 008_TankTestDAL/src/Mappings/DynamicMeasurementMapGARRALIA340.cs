/*
 * Maps DynamicMeasurement over the same main table and wave file join as DynamicMeasurementMap. It
 * adds tbl_tran_tanktest_rmsplot for the measurement category and RMS values. Every joined table
 * is keyed on mes_id, so one entity id spans three rows. Because it targets the same class as
 * DynamicMeasurementMap, only one of the two can be registered in one NHibernate configuration.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class DynamicMeasurementMapGARRALIA340 : ClassMap<DynamicMeasurement>
    {
        public DynamicMeasurementMapGARRALIA340()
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
            Join("tbl_trans_wavefiles", w =>
            {
                w.KeyColumn("mes_id");
                w.Map(prop => prop.FilePath).Column("wave_name");
            });
            // Joins are inner by default. A measurement loads only when both tbl_trans_wavefiles
            // and tbl_tran_tanktest_rmsplot hold a row with its mes_id.
            Join("tbl_tran_tanktest_rmsplot", r =>
            {
                r.KeyColumn("mes_id");
                // CustomType with the enum type stores MeasurementCategory as its numeric value,
                // not its name.
                r.Map(prop => prop.MeasurementCategory, "tankTest_measurement_mode").CustomType(typeof(Common.Enums.MeasurementCategory));
                r.Map(prop => prop.RMSValues).Column("rms_values");
            });
        }
    }
}
