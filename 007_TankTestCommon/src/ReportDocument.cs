/*
 * Represents one generated document of a report: the black and red measurement sets, their
 * references and summary records, and whether the tank counts as tight. Building it from a report
 * appends it to that report's Documents and derives DocumentNum from its position there. FileName
 * is then derived from DocumentNum on first read, unless it was set explicitly.
 * VerificationTimestamp prefers the black summary record over the red one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TankTest.Common.Enums;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/ReportDocument")]
    public class ReportDocument : IReportDocument
    {
        /// <summary>
        /// Backing field for FileName. A null or empty value means the name has not been derived
        /// yet.
        /// </summary>
        private string _fileName;

        public virtual int Id { get; set; }
        public virtual DateTime GeneratedOn { get; set; }
        public virtual int ReportId { get; set; }
        public virtual int TreeNodeId { get; set; }
        public virtual ReportDocumentType Type { get; set; }
        public virtual string DocumentNum { get; set; }
        public virtual string FileName
        {
            get
            {
                // The derived name is cached, so a later change to DocumentNum does not change it.
                // Assigning null or an empty string makes the next read derive the name again.
                if (_fileName == null || _fileName == string.Empty)
                {
                    _fileName = GetFileName();
                }
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }
        public virtual string TemplateFilePath { get; set; }

        public virtual bool AllMeasurementsSafe { get; set; }
        public virtual IMeasurementBase SummaryRecordBlack { get; set; }
        public virtual IMeasurementBase SummaryRecordRed { get; set; }

        public virtual IList<IMeasurementBase> MeasurementsBlack { get; set; }
        public virtual IList<IMeasurementBase> MeasurementsRed { get; set; }
        public virtual IMeasurementBase ReferenceBlack { get; set; }
        public virtual IMeasurementBase ReferenceRed { get; set; }
        public virtual ITankTestDetail TankTestDetails { get; set; }

        public virtual IReport Report { get; set; }

        public ReportDocument()
        {
        }

        public ReportDocument(IReport report)
        {
            Report = report;
            // Adding before numbering matters, because SetReportDocumentNum uses this document's
            // index in report.Documents. Without the Add, IndexOf returns -1 and the number would
            // be 0.
            report.Documents.Add(this); //add to report and report number
            SetReportDocumentNum();
        }

        public ReportDocument(IReportDocument reportDocument)
        {
            // Copies every settable property of the source onto this instance. The cast requires
            // the argument to be a ReportDocument, otherwise it throws InvalidCastException.
            Converter.CopyProperties<ReportDocument, ReportDocument>((ReportDocument)reportDocument, this);
        }

        public virtual void SetReportDocumentNum()
        {
            // Numbers are 1-based positions. For example, with DocumentNumBase "R100", separator
            // "-" and pad length 3, the second document gets "R100-002". A number with more digits
            // than the pad length is left unpadded.
            int nr = Report.Documents.IndexOf(this) + 1; //documents counter

            DocumentNum = string.Format("{0}{1}{2}",
                Report.DocumentNumBase,
                Settings.ReportDocumentNumSeparator,
                nr.ToString().PadLeft(Settings.ReportDocumentNumPadLength, '0'));
        }

        public virtual DateTime VerificationTimestamp
        {
            get
            {
                // The black summary wins when both exist. When neither exists, DateTime.MinValue
                // means there is no timestamp.
                if (SummaryRecordBlack != null)
                {
                    return SummaryRecordBlack.RecordedOn;
                }
                else if (SummaryRecordRed != null)
                {
                    return SummaryRecordRed.RecordedOn;
                }
                return DateTime.MinValue; //default value
            }
        }

        /// <summary>
        /// For example, DocumentNum "R100-002" gives "TankTest Report R100-002.docx".
        /// </summary>
        public virtual string GetFileName()
        {
            return string.Format("TankTest Report {0}.docx", DocumentNum);
        }

        /// <summary>
        /// Tight requires black measurements and a black reference. Any black Rms above the
        /// reference Rms plus Settings.SafetyTolerance fails the check. For example, with reference
        /// 2.0 and tolerance 0.5, a value of 2.6 fails, while 2.5 passes because the comparison is
        /// strict.
        /// </summary>
        public virtual bool DetermineIfTight()
        {
            bool tight = true;

            if (MeasurementsBlack != null && MeasurementsBlack.Count > 0 && ReferenceBlack != null)
            {
                //all Black tests must be lower than or equal to the black reference
                tight = !(MeasurementsBlack.Any(m => m.Rms > ReferenceBlack.Rms + Settings.SafetyTolerance));

                if (tight)
                {
                    // Red is checked only after black passes, and only when red measurements and a
                    // red reference exist. Missing red data does not make the tank untight.
                    if (MeasurementsRed != null && MeasurementsRed.Count > 0 && ReferenceRed != null)
                    {
                        //all Red tests must be lower than or equal to the red reference
                        tight = !(MeasurementsRed.Any(m => m.Rms > ReferenceRed.Rms + Settings.SafetyTolerance));
                    }
                }
            }
            else
            {
                // Without black measurements or a black reference the result is false, whatever
                // the red data holds.
                tight = false;
            }
            return tight;
        }
    }

}
