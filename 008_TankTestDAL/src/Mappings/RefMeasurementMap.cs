/*
 * Maps ReferenceMeasurement to the single table tbl_tran_measur_mttrefbasic. It uses the same
 * measurement columns as the test maps, including a sample rate, with no joins and no summary
 * link.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class RefMeasurementMap : ClassMap<ReferenceMeasurement>
    {
        public RefMeasurementMap()
        {
            Table("tbl_tran_measur_mttrefbasic");
            Id(x => x.Id, "mes_id").CustomSqlType("INTEGER").GeneratedBy.Native();
            Map(x => x.TreeNodeId, "node_id").CustomSqlType("INTEGER");
            Map(x => x.SensorSoftId, "mes_softid").CustomSqlType("TEXT");
            Map(x => x.Rms, "mes_rms").CustomSqlType("FLOAT");
            // MaxRms is stored in mes_peak, while PeakRms goes to mes_realpeak further down; every
            // measurement map pairs them the same way.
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
            // SampleRate is mapped here and in the test and summary maps but not in the
            // ultraextended maps. A ReferenceMeasurement loaded through
            // RefMeasurementMapGARRALIA340 therefore gets no value for it from NHibernate.
            Map(x => x.SampleRate, "mes_samplerate").CustomSqlType("INTEGER");
        }
    }
}
