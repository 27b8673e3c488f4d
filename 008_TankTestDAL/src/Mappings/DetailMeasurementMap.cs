/*
 * Maps TestMeasurement to tbl_tran_measur_mtttestbasic for FluentNHibernate. The constructor
 * registers the table, a database-generated key and one column per property. The column set
 * matches SummaryMeasurementMap, except for the extra sum_mes_id column that links each row to a
 * summary.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class DetailMeasurementMap : ClassMap<TestMeasurement>
    {

        public DetailMeasurementMap()
        {
            Table("tbl_tran_measur_mtttestbasic");
            // Native generation leaves the key to the database, so Id is filled in when the row is
            // inserted rather than by the caller.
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
            Map (x => x.DurationInSeconds, "mes_recordtime").CustomSqlType("INTEGER");
            Map(x => x.SampleRate, "mes_samplerate").CustomSqlType("INTEGER");
            // sum_mes_id is mapped as a plain integer rather than a References association.
            // NHibernate therefore never loads the related TestMeasurementSummary, and the caller
            // must set this id.
            Map(x => x.MeasurementSummaryId, "sum_mes_id").CustomSqlType("INTEGER");
        }

    }
}
