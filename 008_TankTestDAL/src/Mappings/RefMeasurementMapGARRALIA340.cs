/*
 * Maps ReferenceMeasurement to the tables used by DynamicMeasurementMapGARRALIA340: the main row
 * in tbl_tran_measur_ultraextended plus the wave file and RMS plot rows joined on mes_id. A row in
 * these tables can therefore be loaded as either entity by its mes_id. It targets the same class
 * as RefMeasurementMap, and NHibernate allows only one of the two per configuration.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class RefMeasurementMapGARRALIA340 : ClassMap<ReferenceMeasurement>
    {
        public RefMeasurementMapGARRALIA340()
        {
            Table("tbl_tran_measur_ultraextended");
            Id(x => x.Id, "mes_id").CustomSqlType("INTEGER").GeneratedBy.Native(); 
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
            Map (x => x.DurationInSeconds, "mes_recordtime").CustomSqlType("INTEGER");
            Join("tbl_trans_wavefiles", w =>
            {
                w.KeyColumn("mes_id");
                w.Map(prop => prop.FilePath).Column("wave_name");
            });
            // This is an inner join by default. A reference measurement without an rmsplot row for
            // its mes_id is not returned, and saving one inserts such a row.
            Join("tbl_tran_tanktest_rmsplot", r =>
            {
                r.KeyColumn("mes_id");
                // The enum type given to CustomType makes MeasurementCategory persist as its
                // numeric value in tankTest_measurement_mode.
                r.Map(prop => prop.MeasurementCategory, "tankTest_measurement_mode").CustomType(typeof(Common.Enums.MeasurementCategory));
                r.Map(prop => prop.RMSValues).Column("rms_values");
            });
        }
    }
}
