/*
 * Fills a Word tank test report template with data from a ReportDocument, using the Open XML SDK
 * through the DocumentGenerator base class whose hooks it overrides. The constructor reads the
 * template bytes from the path held by the data context and builds two sets of line chart series,
 * one for the black channel and one for the red, from each channel's measurements and reference.
 * When the base invokes the overrides, NonRecursivePlaceholderFound fills the text placeholders,
 * CheckboxPlaceholderFound sets the three checkboxes, and RefreshCharts finds the two charts by
 * drawing title and replaces their data. The GARRALIA340 flag, fixed at construction, is the only
 * mode switch: it sets the chart time step, the device label text and whether content controls get
 * a content lock.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Drawing.Wordprocessing;
using TankTest.Common;
using TankTest.Common.Interfaces;
using WordDocumentGenerator.Library;
using TankTest.BAL.Translation;
using Chart = DocumentFormat.OpenXml.Drawing.Charts.Chart;
using Settings = TankTest.Common.Settings;


namespace TankTest.Document
{
    /// <summary>
    /// The chart data and the mode flag are set only in the constructor and never changed, so each
    /// report needs its own ReportGenerator instance.
    /// </summary>
    public class ReportGenerator : DocumentGenerator
    {
        /// <summary>
        /// Black channel series, built once from MeasurementsBlack and ReferenceBlack and handed to
        /// the chart whose drawing title is chrtBlack in RefreshCharts.
        /// </summary>
        private readonly LineChartData chartDataBlack;
        /// <summary>
        /// Red channel series, built once from MeasurementsRed and ReferenceRed and handed to the
        /// chart whose drawing title is chrtRed.
        /// </summary>
        private readonly LineChartData chartDataRed;
        /// <summary>
        /// Set once in the constructor. It picks the 0.5 s chart step, the GARRALIA340 or TALLALIN device
        /// label, and whether content controls get a content lock.
        /// </summary>
        private bool m_isGARRALIA340;
        #region In-line Content placeholders

        // In-line text content placeholder tags
        protected const string TagVerificationDate = "txtVerificationDate";
        /// <summary>
        /// Each tag string must match the tag stored on a content control in the template, because
        /// NonRecursivePlaceholderFound switches on the tag it reads back from the control.
        /// </summary>
        protected const string TagReportId = "txtReportId";
        protected const string TagSiteName = "txtSiteName";
        protected const string TagSiteAddress = "txtSiteAddress";

        /// <summary>
        /// For device and sensor ids the value comes from the channel's summary record first, then
        /// its reference record, and is "/" when neither exists.
        /// </summary>
        protected const string TagRedDeviceId = "txtRedDeviceId";
        protected const string TagBlackDeviceId = "txtBlackDeviceId";
        protected const string TagRedSensorId = "txtRedSensorId";
        protected const string TagBlackSensorId = "txtBlackSensorId";
        /// <summary>
        /// Date tags fall back to "/" and time tags to an empty string, so a missing record shows a
        /// single "/" rather than one in each cell.
        /// </summary>
        protected const string TagRedRefOnDate = "txtRedRefOnDate";
        protected const string TagRedRefOnTime = "txtRedRefOnTime";
        protected const string TagBlackRefOnDate = "txtBlackRefOnDate";
        protected const string TagBlackRefOnTime = "txtBlackRefOnTime";
        protected const string TagRedMeasuredOnDate = "txtRedMeasuredOnDate";
        protected const string TagRedMeasuredOnTime = "txtRedMeasuredOnTime";
        protected const string TagBlackMeasuredOnDate = "txtBlackMeasuredOnDate";
        protected const string TagBlackMeasuredOnTime = "txtBlackMeasuredOnTime";
        protected const string TagOperator = "txtOperator";
        /// <summary>
        /// These two panel tags are not listed in GetPlaceHolderTagToTypeCollection and no switch
        /// below handles them.
        /// </summary>
        protected const string TagPanelTestResultsRed = "pnlTestResultsRed";
        protected const string TagPanelTestResultsBlack = "pnlTestResultsBlack";
        /// <summary>
        /// The chart titles are compared with a drawing's DocProperties Title (its alt-text title)
        /// in RefreshCharts, not with content control tags.
        /// </summary>
        protected const string AltTitleChartBlack = "chrtBlack";
        protected const string AltTitleChartRed = "chrtRed";

        // Checkbox content control tags
        protected const string TagChkConclusionAllReadingsOK = "chkConclusionAllReadingsOK";
        protected const string TagChkConclusionNoLeakSignal = "chkConclusionNoLeakSignal";
        /// <summary>
        /// This label tag receives a fixed model name chosen by the constructor flag, not a value
        /// from the data context.
        /// </summary>
        protected const string TagLblDeviceId = "lblDeviceId";

        /// <summary>
        /// The tank node name and the before/after tank values read TankTestDetails and render
        /// empty when it is null.
        /// </summary>
        protected const string TagTankNodeName = "txtTankNodeName";
        protected const string TagChkTankLeakSimulator = "chkTankLeakSimulator";

        protected const string TagTankDiameterBefore = "txtTankDiameterBefore";
        protected const string TagTankDiameterAfter = "txtTankDiameterAfter";
        protected const string TagTankLiquidHeightBefore = "txtTankLiquidHeightBefore";
        protected const string TagTankLiquidHeightAfter = "txtTankLiquidHeightAfter";
        protected const string TagTankWaterHeightBefore = "txtTankWaterHeightBefore";
        protected const string TagTankWaterHeightAfter = "txtTankWaterHeightAfter";
        protected const string TagTankDepressionBefore = "txtTankDepressionBefore";
        protected const string TagTankDepressionAfter = "txtTankDepressionAfter";

        /// <summary>
        /// The calibration date prefers the red channel's records over the black channel's; see the
        /// trace in NonRecursivePlaceholderFound.
        /// </summary>
        protected const string TagDeviceCalibrationDate = "txtDeviceCalibDate";

        #endregion

        /// <summary>
        /// The flag is stored before anything else so the chart builders and later hooks all see
        /// the same mode.
        /// </summary>
        public ReportGenerator(
            ReportDocument reportDocument,
            bool isGARRALIA340 
            
            )
        {

            // if isGARRALIA340 is true - automatically set the version of the report generator to GARRALIA340
            m_isGARRALIA340 = isGARRALIA340;

            // The template file is read from disk here, so a missing or unreadable
            // TemplateFilePath makes construction throw before any chart data is built.
            this.GenerationInfo = GetDocumentGenerationInfo(reportDocument);

            // Both series sets are built eagerly even if the template has no chart; a null
            // measurement list still yields a full padded time axis.
            this.chartDataBlack = ReportGenerator.GetDataForGARRALIALineChart(
                reportDocument.MeasurementsBlack, 
                reportDocument.ReferenceBlack, 
                isGARRALIA340);

            this.chartDataRed = ReportGenerator.GetDataForGARRALIALineChart(
                reportDocument.MeasurementsRed,
                reportDocument.ReferenceRed,
                   isGARRALIA340);
        }

        /// <summary>
        /// Reads the whole template into a byte array, so the file is not held open once this
        /// returns, and attaches metadata whose type and version strings are fixed regardless of
        /// the data context.
        /// </summary>
        private static WordDocumentGenerator.Library.DocumentGenerationInfo GetDocumentGenerationInfo(IReportDocument dataContext)
        {
            DocumentGenerationInfo documentGenerationInfo = new DocumentGenerationInfo();

            // Get the GARRALIA template file data from the location pointed to by the data context.
            byte[] templateData = File.ReadAllBytes(dataContext.TemplateFilePath);

            documentGenerationInfo.Metadata = new WordDocumentGenerator.Library.DocumentMetadata
            {
                DocumentType = "GarraliaTankTestReport",
                DocumentVersion = "1.0"
            };

            documentGenerationInfo.DataContext = dataContext;
            documentGenerationInfo.TemplateData = templateData;
            documentGenerationInfo.IsDataBoundControls = false;

            return documentGenerationInfo;
        }

        #region Chart data
        // x-axis labels are separated by 0.5s for GARRALIA340 and by 1s otherwise
        public static LineChartData GetDataForGARRALIALineChart(IList<IMeasurementBase> measurements, IMeasurementBase reference, bool isGARRALIA340)
        {
            // Builds four parallel string lists that always end up the same length, one entry per
            // time point: time label, measured RMS, reference RMS, and reference RMS plus
            // Settings.SafetyTolerance. An empty string marks a point with no value.
            LineChartData chartData = new LineChartData();

            List<string> timeLabels = new List<string>();
            List<string> measuredValues = new List<string>();
            List<string> referenceValues = new List<string>();
            List<string> safetyLimitValues = new List<string>();

            // Elapsed-time value written as each point's x-axis label; it starts at 0 and grows by
            // step per point.
            double x = 0;

            // With step 0.5 and no measurements the padding loop writes labels 0, 0.5, … 60.5,
            // which is 122 points; with step 1 it writes 0 through 60, which is 61 points.
            var step = isGARRALIA340 ? 0.5 : 1;

            // Any RMS not strictly greater than this sentinel counts as missing and is written as
            // an empty string.
            float invalidNumber = -99999;

            // With no measurement list the measured series is all empty and only the reference and
            // safety limit lines carry values.
            if (measurements == null)
            {
                while (x < 61)
                {
                    timeLabels.Add(x.ToString());
                    measuredValues.Add("");
                    // The reference RMS is repeated at every point so it plots as a flat line, and
                    // the safety limit as a second flat line SafetyTolerance above it; without a
                    // valid reference both lines stay empty.
                    if (reference != null && reference.Rms > invalidNumber)
                    {
                        referenceValues.Add(reference.Rms.ToString());
                        safetyLimitValues.Add((reference.Rms + Settings.SafetyTolerance).ToString());
                    }
                    else
                    {
                        referenceValues.Add("");
                        safetyLimitValues.Add("");
                    }
                    x = x + step;
                }
            }
            else
            {
                // The foreach casts each IMeasurementBase to MeasurementBase, so an item of
                // another implementing type throws InvalidCastException. There is no upper limit:
                // if the measurements reach x = 61 or beyond, the padding loop below adds nothing.
                foreach (MeasurementBase item in measurements)
                {
                    timeLabels.Add(x.ToString());
                    if (item.Rms > invalidNumber)
                    {
                        measuredValues.Add(item.Rms.ToString());
                    }
                    else
                    {
                        measuredValues.Add("");
                    }


                    if (reference != null && reference.Rms > invalidNumber)
                    {
                        referenceValues.Add(reference.Rms.ToString());
                        safetyLimitValues.Add((reference.Rms + Settings.SafetyTolerance).ToString());
                    }
                    else
                    {
                        referenceValues.Add("");
                        safetyLimitValues.Add("");
                    }

                    x = x + step;
                }

                // Pads the remaining time up to 61. Example with step 1 and 40 measurements: x is
                // 40 after the loop above, and padding adds labels 40 through 60, giving 61 points
                // in all.
                while (x < 61)
                {
                    timeLabels.Add(x.ToString());
                    measuredValues.Add("");
                    if (reference != null && reference.Rms > invalidNumber)
                    {
                        referenceValues.Add(reference.Rms.ToString());
                        safetyLimitValues.Add((reference.Rms + Settings.SafetyTolerance).ToString());
                    }
                    else
                    {
                        referenceValues.Add("");
                        safetyLimitValues.Add("");
                    }
                    x = x + step;
                }
            }
           


            // Series names use the translated Labels captions, except the safety limit, whose name
            // is a fixed string.
            chartData.columnNameToSeries.Add(Labels.Report_Chart_Series_Time, timeLabels);
            chartData.columnNameToSeries.Add(Labels.GridCaption_Measurements, measuredValues);
            chartData.columnNameToSeries.Add(Labels.GridCaption_References, referenceValues);
            chartData.columnNameToSeries.Add("Safety limit", safetyLimitValues);

            return chartData;
        }
        #endregion

        /// <summary>
        /// Gives the placeholder type of each tag. The InLineContent tags here match the cases in
        /// NonRecursivePlaceholderFound, and the three CheckBoxContentControl tags match the cases
        /// in CheckboxPlaceholderFound.
        /// </summary>
        protected override Dictionary<string, PlaceHolderType> GetPlaceHolderTagToTypeCollection()
        {
            return new Dictionary<string, PlaceHolderType> {
                { TagVerificationDate, PlaceHolderType.InLineContent },
                { TagReportId, PlaceHolderType.InLineContent },
                { TagSiteName, PlaceHolderType.InLineContent },
                { TagSiteAddress, PlaceHolderType.InLineContent },

                { TagRedDeviceId, PlaceHolderType.InLineContent },
                { TagBlackDeviceId, PlaceHolderType.InLineContent },
                { TagRedSensorId, PlaceHolderType.InLineContent },
                { TagBlackSensorId, PlaceHolderType.InLineContent },
                { TagRedRefOnDate, PlaceHolderType.InLineContent },
                { TagRedRefOnTime, PlaceHolderType.InLineContent },
                { TagBlackRefOnDate, PlaceHolderType.InLineContent },
                { TagBlackRefOnTime, PlaceHolderType.InLineContent },
                { TagRedMeasuredOnDate, PlaceHolderType.InLineContent },
                { TagRedMeasuredOnTime, PlaceHolderType.InLineContent },
                { TagBlackMeasuredOnDate, PlaceHolderType.InLineContent },
                { TagBlackMeasuredOnTime, PlaceHolderType.InLineContent },
                { TagOperator, PlaceHolderType.InLineContent },

            { TagChkConclusionAllReadingsOK, PlaceHolderType.CheckBoxContentControl },
            { TagChkConclusionNoLeakSignal, PlaceHolderType.CheckBoxContentControl},
                { TagLblDeviceId, PlaceHolderType.InLineContent },

                { TagTankNodeName, PlaceHolderType.InLineContent},
                { TagChkTankLeakSimulator, PlaceHolderType.CheckBoxContentControl},

                { TagTankDiameterBefore, PlaceHolderType.InLineContent},
                { TagTankDiameterAfter, PlaceHolderType.InLineContent},
                { TagTankLiquidHeightBefore, PlaceHolderType.InLineContent},
                { TagTankLiquidHeightAfter, PlaceHolderType.InLineContent},
                { TagTankWaterHeightBefore, PlaceHolderType.InLineContent},
                { TagTankWaterHeightAfter, PlaceHolderType.InLineContent},
                { TagTankDepressionBefore, PlaceHolderType.InLineContent},
                { TagTankDepressionAfter, PlaceHolderType.InLineContent},

                { TagDeviceCalibrationDate, PlaceHolderType.InLineContent},
            };
        }

        /// <summary>
        /// No ignore-type placeholders are declared in the tag map, so this hook has nothing to do.
        /// </summary>
        protected override void IgnorePlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext)
        {
            return;
        }

        /// <summary>
        /// Executes when a checkbox content placeholder is found.
        /// </summary>
        /// <param name="placeholderTag"></param>
        /// <param name="openXmlElementDataContext"></param>
        protected override void CheckboxPlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext)
        {
            // Quietly skips a call that lacks an element or a data context instead of throwing.
            if (openXmlElementDataContext == null ||
                openXmlElementDataContext.Element == null || 
                openXmlElementDataContext.DataContext == null)
            {
                return;
            }
            // The casts use "as", yet reportDocument and contentControl are used below without
            // null checks, so the data context must be a ReportDocument and the element an
            // SdtElement.
            ReportDocument reportDocument = openXmlElementDataContext.DataContext as ReportDocument;
            DocumentFormat.OpenXml.Wordprocessing.SdtElement contentControl = openXmlElementDataContext.Element as DocumentFormat.OpenXml.Wordprocessing.SdtElement;
            switch (placeholderTag)
            {
                // A tight result ticks both conclusion boxes; otherwise no toggle call is made and
                // each box keeps the state it has in the template.
                case TagChkConclusionAllReadingsOK:
                case TagChkConclusionNoLeakSignal:
                    if (reportDocument.DetermineIfTight() == true)
                    {
                        base.ToggleCheckboxContentControl(openXmlElementDataContext.Element as DocumentFormat.OpenXml.Wordprocessing.SdtElement, true);
                        // Returning here skips the GARRALIA340 lock, so a ticked conclusion box is
                        // never locked by this method.
                        return;
                    }
                    // Add lock to fields just for garralia340 reports. If the control is not added as locked - isChecked option doesn't work (for lock contentControlProtection = "4")
                    if (m_isGARRALIA340)
                    {
                        // The SdtContentLocked value blocks editing of the control's contents
                        // while still allowing the control itself to be deleted.
                        Lock item = new Lock() { Val = LockingValues.SdtContentLocked };
                        contentControl.SdtProperties.Append(new OpenXmlElement[] { item });

                        // Both branches break without a toggle call, so an unticked conclusion box
                        // is locked (GARRALIA340) or left untouched, never explicitly cleared.
                        break;
                    }
                       break;
                 // The leak simulator box is always set explicitly, ticked only when
                 // TankTestDetails exists and LeakSimulatorUsed is true, and is never locked
                 // because both branches return.
                 case TagChkTankLeakSimulator:
                      if (reportDocument.TankTestDetails != null && reportDocument.TankTestDetails.LeakSimulatorUsed == true)
                    {
                        base.ToggleCheckboxContentControl(contentControl, true);
                        return;
                    }
                    else
                    {
                        base.ToggleCheckboxContentControl(contentControl, false);
                        return;
                    }
            }    
        }

        /// <summary>
        /// Reads the tag back from the control instead of using placeholderTag, picks a text value
        /// by that tag, optionally rewrites the tag with a description, adds the GARRALIA340 lock
        /// and writes the value. A tag with no matching case keeps innerTagValue empty, so its
        /// content is set to an empty string.
        /// </summary>
        protected override void NonRecursivePlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext)
        {
            if (openXmlElementDataContext == null || openXmlElementDataContext.Element == null || openXmlElementDataContext.DataContext == null)
            {
                return;
            }

            string innerTag = string.Empty;
            string innerTagDescription = string.Empty;

            // Only innerTag selects a case below; the description returned alongside it is not
            // read afterwards.
            base.GetTagValue(openXmlElementDataContext.Element as SdtElement, out innerTag, out innerTagDescription);

            string innerTagReportDescription = string.Empty;
            string innerTagValue = string.Empty;

            // Several cases dereference reportDocument.Report without a check, so Report must be
            // non-null whenever those tags appear.
            ReportDocument reportDocument = openXmlElementDataContext.DataContext as ReportDocument;
            switch (innerTag)
            {
                case TagVerificationDate:
                    // In .NET custom formats the colon is the culture's time separator, so this
                    // text can differ with the current culture.
                    innerTagValue = reportDocument.GeneratedOn.ToString("yyyy-MM-dd HH:mm");
                    break;
                case TagReportId:
                    innerTagValue = reportDocument.DocumentNum;
                    break;
                case TagSiteName:
                    // Site name is the only case that sets a description, which later rewrites the
                    // control's tag to carry the site name.
                    innerTagReportDescription = reportDocument.Report.SiteName;
                    innerTagValue = reportDocument.Report.SiteName;
                    break;
                case TagSiteAddress:
                    innerTagValue = reportDocument.Report.SiteAddress;
                    break;
                // Falls back from the summary record to the reference record; "/" marks a channel
                // with neither.
                case TagRedDeviceId:
                    {
                        if (reportDocument.SummaryRecordRed != null)
                        {
                            innerTagValue = reportDocument.SummaryRecordRed.DeviceSerialNr.ToString();
                        }
                        else
                        {
                            if (reportDocument.ReferenceRed != null)
                            {
                                innerTagValue = reportDocument.ReferenceRed.DeviceSerialNr.ToString();
                            }
                            else
                            {
                                innerTagValue = "/";
                            }
                        }
                        
                        break;
                    }
                case TagBlackDeviceId:
                    {
                        if (reportDocument.SummaryRecordBlack != null)
                        {
                            innerTagValue = reportDocument.SummaryRecordBlack.DeviceSerialNr.ToString();
                        }
                        else
                        {
                            if (reportDocument.ReferenceBlack != null)
                            {
                                innerTagValue = reportDocument.ReferenceBlack.DeviceSerialNr.ToString();
                            }
                            else
                            {
                                innerTagValue = "/";
                            }

                        }

                        break;
                    }
                case TagRedSensorId:
                    {
                        if (reportDocument.SummaryRecordRed != null)
                        {
                            innerTagValue = reportDocument.SummaryRecordRed.SensorSerialNr.ToString();
                        }
                        else
                        {
                            if (reportDocument.ReferenceRed != null)
                            {
                                innerTagValue = reportDocument.ReferenceRed.SensorSerialNr.ToString();
                            }
                            else
                            {
                                innerTagValue = "/";
                            }
                        }

                        break;
                    }
                case TagBlackSensorId:
                    {
                        if (reportDocument.SummaryRecordBlack != null)
                        {
                            innerTagValue = reportDocument.SummaryRecordBlack.SensorSerialNr.ToString();
                        }
                        else
                        {
                            if (reportDocument.ReferenceBlack != null)
                            {
                                innerTagValue = reportDocument.ReferenceBlack.SensorSerialNr.ToString();
                            }
                            else
                            {
                                innerTagValue = "/";
                            }
                        }


                        break;
                    }
                // Reference dates and times come from the reference record only, with no fallback
                // to the summary record.
                case TagRedRefOnDate:
                {
                    if (reportDocument.ReferenceRed != null)
                        innerTagValue = reportDocument.ReferenceRed.RecordedOn.ToString("yyyy-MM-dd");
                    else
                        innerTagValue = "/";
                        break;
                }
               
                case TagRedRefOnTime:
                    {
                        if (reportDocument.ReferenceRed != null)
                            innerTagValue = reportDocument.ReferenceRed.RecordedOn.ToString("HH:mm");
                        else
                            innerTagValue = "";
                        break;
                    }
                case TagBlackRefOnDate:
                    {
                        if (reportDocument.ReferenceBlack != null)
                            innerTagValue = reportDocument.ReferenceBlack.RecordedOn.ToString("yyyy-MM-dd");
                        else
                            innerTagValue = "/";
                        break;
                    }
                   
                case TagBlackRefOnTime:
                    {
                        if (reportDocument.ReferenceBlack != null)
                            innerTagValue = reportDocument.ReferenceBlack.RecordedOn.ToString("HH:mm");
                        else
                            innerTagValue = "";
                        break;
                    }
                // Measured dates and times come from the summary record only, with no fallback to
                // the reference record.
                case TagRedMeasuredOnDate:
                    {
                        if(reportDocument.SummaryRecordRed != null)
                            innerTagValue = reportDocument.SummaryRecordRed.RecordedOn.ToString("yyyy-MM-dd");
                        else
                            innerTagValue = "/";
                        break;
                    }
                    
                case TagRedMeasuredOnTime:
                    {
                        if (reportDocument.SummaryRecordRed != null)
                            innerTagValue = reportDocument.SummaryRecordRed.RecordedOn.ToString("HH:mm");
                        else
                            innerTagValue = "";
                        break;
                    }
                case TagBlackMeasuredOnDate:
                    {
                        if (reportDocument.SummaryRecordBlack != null)
                            innerTagValue = reportDocument.SummaryRecordBlack.RecordedOn.ToString("yyyy-MM-dd");
                        else
                            innerTagValue = "/";
                        break;
                    }
                case TagBlackMeasuredOnTime:
                    {
                        if(reportDocument.SummaryRecordBlack != null)
                            innerTagValue = reportDocument.SummaryRecordBlack.RecordedOn.ToString("HH:mm");
                        else
                            innerTagValue = "";
                        break;
                    }
                // A null operator becomes an empty string, so the control is cleared rather than
                // left with its template text.
                case TagOperator:
                    {
                        if (reportDocument.Report.Operator != null)
                            innerTagValue = reportDocument.Report.Operator;
                        else
                            innerTagValue = "";
                        break;
                    }
                // The label depends only on the constructor flag, not on any field of the report.
                case TagLblDeviceId:
                    {
                        if (m_isGARRALIA340)
                        {
                            innerTagValue = "GARRALIA340";
                        }
                        else
                        {
                            innerTagValue = "TALLALIN";
                        }    
                        break;
                    }
                case TagTankNodeName:
                    {
                        if (reportDocument.TankTestDetails != null)
                            innerTagValue = reportDocument.TankTestDetails.TankNodeName;
                        else
                            innerTagValue = "";
                        break;
                    }
                // tank test details tags
                case TagTankDiameterBefore:
                    // Each tank value is the number's default ToString text; a null
                    // TankTestDetails leaves every one of these fields empty.
                    innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.TankDiameterBefore.ToString();
                    break;
                case TagTankDiameterAfter:
                    innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.TankDiameterAfter.ToString();
                    break;
                case TagTankLiquidHeightBefore:
                    innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.LiquidHeightBefore.ToString();
                    break;
                case TagTankLiquidHeightAfter:
                    innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.LiquidHeightAfter.ToString();
                    break;
                case TagTankWaterHeightBefore:
                    innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.WaterHeightBefore.ToString();
                    break;
                case TagTankWaterHeightAfter:
                    innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.WaterHeightAfter.ToString();
                    break;
                case TagTankDepressionBefore:
                    innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.DepressionBefore.ToString();
                    break;
                case TagTankDepressionAfter:
                 innerTagValue = reportDocument.TankTestDetails == null ? "" : reportDocument.TankTestDetails.DepressionAfter.ToString();
                        break;
                 // Red overrides black when present. Trace: black summary present and both red
                 // records null gives the black date, because the empty check fails and the value
                 // is kept; no record on either channel gives "/"; a red summary record always
                 // wins.
                 case TagDeviceCalibrationDate:
                        if (reportDocument.SummaryRecordBlack != null)
                        {
                            innerTagValue = reportDocument.SummaryRecordBlack.EquipmentCalibrationDate.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            if (reportDocument.ReferenceBlack != null)
                            {
                                innerTagValue = reportDocument.ReferenceBlack.EquipmentCalibrationDate.ToString("yyyy-MM-dd");
                            }
                        }

                        if (reportDocument.SummaryRecordRed != null)
                        {
                            innerTagValue = reportDocument.SummaryRecordRed.EquipmentCalibrationDate.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            if (reportDocument.ReferenceRed != null)
                            {
                                innerTagValue = reportDocument.ReferenceRed.EquipmentCalibrationDate.ToString("yyyy-MM-dd");
                            }
                            else if (innerTagValue == string.Empty)
                            {
                                innerTagValue = "/";
                            }
                        }
                        // A date formatted as year 1 is the DateTime minimum, which here means the
                        // calibration date was never set, so it is shown as "/" as well.
                        if (innerTagValue.Equals("0001-01-01"))
                    {
                        innerTagValue = "/";
                    }
                        break;
            }

            // Relationship between a content description text and the actual content value will be set up below.
            if (string.IsNullOrEmpty(innerTagReportDescription) == false)
            {
                // The tag is rewritten before the content is set, so the control keeps its tag
                // text together with the description.
                base.SetTagValue(openXmlElementDataContext.Element as DocumentFormat.OpenXml.Wordprocessing.SdtElement, base.GetFullTagValue(innerTag, innerTagReportDescription));
            }

            SdtElement contentControl = openXmlElementDataContext.Element as DocumentFormat.OpenXml.Wordprocessing.SdtElement;

            // Add lock to fields just for garralia340 reports. If the control is not added as locked - isChecked option doesn't work (for lock contentControlProtection = "4")
            if (m_isGARRALIA340)    
            {
                // Every text placeholder reached here gets a lock in GARRALIA340 mode, including
                // tags with no matching case, and the lock is added before the value is written.
                Lock item = new Lock() { Val = LockingValues.SdtContentLocked };
                contentControl.SdtProperties.Append(new OpenXmlElement[] { item });
            }

            // Writes the value even when it is empty, so unmatched or missing data clears the
            // template text.
            this.SetContentOfContentControl(contentControl, innerTagValue);
        }

        /// <summary>
        /// No recursive placeholders are declared in the tag map, so this hook has nothing to fill.
        /// </summary>
        protected override void RecursivePlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext)
        {
            return;
        }

        /// <summary>
        /// No container placeholders are declared in the tag map either, so this hook is also left
        /// empty.
        /// </summary>
        protected override void ContainerPlaceholderFound(string placeholderTag, OpenXmlElementDataContext openXmlElementDataContext)
        {
            return;
        }

        /// <summary>
        /// Only drawings in the main body are visited, so a chart in a header or footer is not
        /// refreshed. Each matching drawing's chart reference is resolved to its ChartPart, whose
        /// line chart data is then replaced and saved.
        /// </summary>
        protected override void RefreshCharts(MainDocumentPart mainDocumentPart)
        {
            if (mainDocumentPart != null)
            {
                foreach (var drawing in mainDocumentPart.Document.Body.Descendants<Drawing>())
                {
                    // Only the first DocProperties in a drawing is checked for the alt-text title.
                    DocProperties docProperties = drawing.Descendants<DocProperties>().FirstOrDefault();
                    if (docProperties != null)
                    {
                        // This title filter means the default branch below is never reached, so
                        // chartData is always one of the two series sets.
                        if (docProperties.Title != null && (docProperties.Title.Value == AltTitleChartBlack || docProperties.Title.Value == AltTitleChartRed))
                        {
                            LineChartData chartData = null;

                            switch (docProperties.Title.Value) // find what type of Chart this is
                            {
                                case AltTitleChartBlack:
                                    chartData = this.chartDataBlack;
                                    break;

                                case AltTitleChartRed:
                                    chartData = this.chartDataRed;
                                    break;
                                default:
                                    break;
                            }

                            // The chart part is found through the relationship id held by the
                            // drawing's chart reference.
                            var chartReference = drawing.Descendants<ChartReference>().FirstOrDefault();
                            if (chartReference != null && chartReference.Id != null)
                            {
                                var chartPart = mainDocumentPart.GetPartById(chartReference.Id) as ChartPart;
                                if (chartPart != null)
                                {
                                    // Only the first Chart in the chart space is checked, and a
                                    // chart without a LineChart is left as the template has it.
                                    Chart chart = chartPart.ChartSpace.Elements<Chart>().FirstOrDefault();
                                    if (chart != null && chart.Descendants<LineChart>().FirstOrDefault() != null)
                                    {
                                        // Refresh the line chart data.
                                        new LineChartEx(chartPart, chartData).Refresh();

                                        // Save the chart part.
                                        chartPart.ChartSpace.Save();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds no protection. The only locks are the per-control content locks added for GARRALIA340.
        /// </summary>
        protected override void SetDocumentProtection(WordprocessingDocument wordDocument)
        {
            return;
        }
    }
}
