/*
 * Maps TestMeasurementSummary to tbl_tran_measur_mtttestsummary, with one column per property and
 * no joins. Test measurements point back to a summary through sum_mes_id, which
 * DetailMeasurementMap maps as a plain integer. The link is therefore kept by the code that sets
 * it, not by NHibernate.
 */
using FluentNHibernate.Mapping;
using TankTest.Common;

namespace TankTest.DAL.Mappings
{
    public class SummaryMeasurementMap : ClassMap<TestMeasurementSummary>
    {
        public SummaryMeasurementMap()
        {
            Table("tbl_tran_measur_mtttestsummary");
            // A summary's generated mes_id is the value to store in sum_mes_id of its detail rows,
            // and it is available only once the summary has been saved.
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
            Map(x => x.DurationInSeconds, "mes_recordtime").CustomSqlType("INTEGER");
            Map(x => x.SampleRate, "mes_samplerate").CustomSqlType("INTEGER");
        }
    }
}
