/*
 * Contract for one document within a report: its type, number, file and template paths, and the
 * tree node it covers. It also holds the black and red channel measurements, references and
 * summary records, plus tank test details. Report links back to the owning IReport alongside the
 * ReportId key.
 */
using System;
using System.Collections.Generic;
using TankTest.Common.Enums;

namespace TankTest.Common.Interfaces
{
    public interface IReportDocument
    {
        int Id { get; set; }
        DateTime GeneratedOn { get; set; }
        int ReportId { get; set; }
        int TreeNodeId { get; set; }
        ReportDocumentType Type { get; set; }
        string DocumentNum { get; set; }
        string FileName { get; set; }
        string TemplateFilePath { get; set; }
        bool AllMeasurementsSafe { get; set; }
        IMeasurementBase SummaryRecordBlack { get; set; }
        IMeasurementBase SummaryRecordRed { get; set; }

        IList<IMeasurementBase> MeasurementsBlack { get; set; }
        IList<IMeasurementBase> MeasurementsRed { get; set; }
        IMeasurementBase ReferenceBlack { get; set; }
        IMeasurementBase ReferenceRed { get; set; }
        ITankTestDetail TankTestDetails { get; set; }

        IReport Report { get; set; }
    }
}
