/*
 * Tests the report side of the program: installing the Word template at start, filling a generated
 * docx from a ReportDeviceFile database, writing a shortcut file, and PersistenceManager's save,
 * read and delete. The report test builds its ReportDocument in ReportFor from the selected
 * measurements of the tank. It then opens the produced bytes with the Open XML SDK and reads
 * content controls by tag and chart series by chart title. A second pass regenerates the document
 * without the red records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TankTest.BAL;
using TankTest.Common;
using TankTest.Common.Enums;
using TankTest.DAL;
using TankTest.Document;
using Xunit;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Settings = TankTest.Common.Settings;
using TreeNode = TankTest.Common.TreeNode;

namespace MelviVik.Tests
{
    [Collection("TankTest")]
    public class TankTestReportTests
    {
        /// <summary>
        /// The program's start: TemplateRepository's static Init runs on a TestResult folder that
        /// is empty, holds an older template, or holds the current one.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("older")]
        [InlineData("current")]
        public void TemplatesAreInstalledUpgradedOrKept(string existing)
        {
            // The single configured template. Its Path folder is deleted and recreated so Init
            // starts from a known state.
            TemplateConfigItem item = TemplateConfig.Items.Single();
            string folder = item.Path;
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            // Marker time put on the current template so the test can tell whether Init rewrote
            // the file.
            DateTime kept = new DateTime(2001, 2, 3);
            if (existing == "older")
            {
                // An empty document at the default path plays the older template, since its bytes
                // differ from item.DefaultFile.
                using (WordprocessingDocument old = WordprocessingDocument.Create(item.DefaultFilePath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                    old.AddMainDocumentPart().Document = new Document(new Body());
            }
            else if (existing == "current")
            {
                File.WriteAllBytes(item.DefaultFilePath, item.DefaultFile);
                File.SetLastWriteTime(item.DefaultFilePath, kept);
            }

            // Init is private and static, so it is called by reflection, which wraps any exception
            // it throws in a TargetInvocationException. CloseMessageBoxes closes any box it shows.
            CloseMessageBoxes(() => typeof(TemplateRepository).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));

            Assert.Contains(TemplateRepository.Get(), t => t.FileName == "TankTest - Standard.docx");
            // In every case the default path ends up holding the shipped bytes.
            Assert.Equal(item.DefaultFile, File.ReadAllBytes(item.DefaultFilePath));
            Assert.Equal(1, item.Version);
            Assert.Equal("en", item.LanguageCode);
            // Only the older case leaves exactly one backup copy.
            Assert.Equal(existing == "older", Directory.GetFiles(folder, "TankTest - Standard (backup *).docx").Length == 1);
            // Only the current case keeps the file untouched.
            Assert.Equal(existing == "current", File.GetLastWriteTime(item.DefaultFilePath) == kept);
            // A read-only copy under RescuePath exists in every case.
            Assert.True(File.GetAttributes(Path.Combine(item.RescuePath, item.DefaultFileName)).HasFlag(FileAttributes.ReadOnly));
        }

        [Theory]
        [InlineData("tanktest.db", false)]
        [InlineData("garralia280_tanktest.db", true)]
        public void WordReportHoldsTheSelectedMeasurements(string dbName, bool isGARRALIA340)
        {
            // Fixes the culture so dates and numbers in the document are formatted for en-US.
            Settings.InitCultureInfo("en-US");
            string file = TestFiles.NewDbFile(dbName);
            ReportDeviceFile.Create(file, isGARRALIA340);

            TreeNodeList tree = MeasurementController.GetData(file, true);
            tree.SelectLastMeasurements();
            TreeNode tank = tree.GetLevel1Parents().Single();
            ReportDocument document = ReportFor(file, tank, isGARRALIA340);

            byte[] docx = new ReportGenerator(document, isGARRALIA340).GenerateDocument();

            using (WordprocessingDocument word = WordprocessingDocument.Open(new MemoryStream(docx), false))
            {
                // Controls are keyed by the part of their tag before ':', because a filled control
                // carries its value after it, as the txtSiteName check shows. ToDictionary throws
                // on a repeated key.
                Dictionary<string, SdtElement> controls = word.MainDocumentPart.Document.Body.Descendants<SdtElement>()
                    .ToDictionary(e => e.SdtProperties.GetFirstChild<Tag>().Val.Value.Split(':')[0]);
                // Single: each checked control must hold exactly one Text element.
                Func<string, string> text = tag => controls[tag].Descendants<Text>().Single().Text;
                Assert.Equal("1234-00042.01", text("txtReportId"));
                Assert.Equal("North depot", text("txtSiteName"));
                Assert.Equal("txtSiteName:North depot", controls["txtSiteName"].SdtProperties.GetFirstChild<Tag>().Val.Value);
                // The verification date comes from the document's GeneratedOn set in ReportFor,
                // not from a measurement time.
                Assert.Equal("2020-05-06 10:00", text("txtVerificationDate"));
                Assert.Equal("2020-05-04", text("txtBlackRefOnDate"));
                Assert.Equal("11:30", text("txtRedMeasuredOnTime"));
                Assert.Equal("7001", text("txtBlackDeviceId"));
                Assert.Equal("8002", text("txtRedSensorId"));
                Assert.Equal("2019-12-01", text("txtDeviceCalibDate"));
                Assert.Equal(isGARRALIA340 ? "GARRALIA340" : "TALLALIN", text("lblDeviceId"));
                // TALLALIN reports leave the tank fields empty, since that file has no tank test
                // detail.
                Assert.Equal(isGARRALIA340 ? "Tank 1" : "", text("txtTankNodeName"));
                Assert.Equal(isGARRALIA340 ? "2500" : "", text("txtTankDiameterBefore"));
                Assert.Equal(isGARRALIA340 ? "17" : "", text("txtTankDepressionAfter"));
                // TALLALIN passes, with black readings up to 31 against reference 30 and red up to
                // 41 against 40. GARRALIA340 fails on the red reading 45 against reference 40.
                bool tight = document.DetermineIfTight();
                Assert.Equal(!isGARRALIA340, tight);
                // Checked box character when the tank is tight, empty box otherwise.
                Assert.Equal(tight ? "\u2612" : "\u2610", text("chkConclusionAllReadingsOK"));
                Assert.Equal(isGARRALIA340 ? "\u2612" : "\u2610", text("chkTankLeakSimulator"));
                // Only the GARRALIA340 report locks the content of the report id control.
                Assert.Equal(isGARRALIA340, controls["txtReportId"].SdtProperties.Elements<Lock>().Any(l => l.Val == LockingValues.SdtContentLocked));

                // The black chart is the chart part whose first drawing text is the title "Black
                // channel".
                C.LineChartSeries[] black = word.MainDocumentPart.ChartParts
                    .Select(p => p.ChartSpace.Descendants<C.LineChart>().Single())
                    .First(c => c.Ancestors<C.ChartSpace>().Single().Descendants<DocumentFormat.OpenXml.Drawing.Text>().First().Text == "Black channel")
                    .Elements<C.LineChartSeries>().ToArray();
                Assert.Equal(new[] { "Measurements", "Reference", "Safety limit" }, black.Select(s => s.SeriesText.InnerText));
                string[] times = black[0].Descendants<C.StringPoint>().Select(p => p.InnerText).ToArray();
                // The axis has 61 labels one second apart for TALLALIN and 122 labels half a
                // second apart for GARRALIA340, running 0 to 60 and 0 to 60.5.
                Assert.Equal(isGARRALIA340 ? new[] { "0", "0.5", "1" } : new[] { "0", "1", "2" }, times.Take(3));
                Assert.Equal(isGARRALIA340 ? 122 : 61, times.Length);
                // TALLALIN: the summary (recorded at the start) comes with its detail rows
                Assert.Equal(isGARRALIA340 ? new[] { "29", "30", "31" } : new[] { "31", "29", "30", "31" }, black[0].Descendants<C.NumericPoint>().Select(p => p.InnerText));
                // The reference series ends at the black reference Rms 30, and the safety limit
                // series starts at 32.
                Assert.Equal("30", black[1].Descendants<C.NumericPoint>().Last().InnerText);
                Assert.Equal("32", black[2].Descendants<C.NumericPoint>().First().InnerText);
            }

            // without red records the calibration date is the black one's
            document.SummaryRecordRed = document.ReferenceRed = null;
            // The same document regenerated with the red fields cleared by the line above.
            using (WordprocessingDocument word = WordprocessingDocument.Open(new MemoryStream(new ReportGenerator(document, isGARRALIA340).GenerateDocument()), false))
                Assert.Equal("2019-12-01", word.MainDocumentPart.Document.Body.Descendants<SdtElement>().Single(e => e.SdtProperties.GetFirstChild<Tag>().Val.Value == "txtDeviceCalibDate").InnerText);
        }

        [Fact]
        public void ShortcutIsWrittenOnceAndThenKept()
        {
            // Link path in a fresh test directory; the written file is read back with ".lnk"
            // added.
            string link = Path.Combine(Path.GetDirectoryName(TestFiles.NewDbFile("x")), "TankTest");

            new ShortcutHelpers().CreateShortcut("/opt/tanktest/TankTest.exe", link, "Tank test reports", "/report", "CTRL+ALT+T", "/opt/tanktest");
            string written = File.ReadAllText(link + ".lnk");
            // A second call on the same file must leave the first content as it was.
            new ShortcutHelpers().CreateShortcut("/opt/other.exe", link + ".lnk");

            Assert.Equal(written, File.ReadAllText(link + ".lnk"));
            // The working directory is written as "=" followed by the path at the end of a line.
            foreach (string value in new[] { "/opt/tanktest/TankTest.exe", "Tank test reports", "/report", "CTRL+ALT+T", "=/opt/tanktest" + Environment.NewLine })
                Assert.Contains(value, written);
        }

        [Fact]
        public void PersistenceManagerSavesReadsAndDeletes()
        {
            // Points DataDirectory at a fresh test directory, with a trailing slash, before the
            // manager is created.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.GetDirectoryName(TestFiles.NewDbFile("x")) + "/");
            using (PersistenceManager manager = new PersistenceManager())
            {
                TankTest.DAL.Entities.Operator ann = new TankTest.DAL.Entities.Operator { Name = "Ann", CertificateNum = "C-7", Active = 1 };
                manager.Save(ann);
                // Each read passes a SessionAction. After Delete and the End read, the final
                // BeginAndEnd read must find no row.
                Assert.Single(manager.GetAll<TankTest.DAL.Entities.Operator>(SessionAction.Continue));

                Assert.Equal("C-7", ((TankTest.DAL.Entities.Operator)manager.GetById<TankTest.DAL.Entities.Operator>(ann.Id)).CertificateNum);
                Assert.Single(manager.GetEquals<TankTest.DAL.Entities.Operator>("Name", "Ann"));
                manager.Delete(ann);
                manager.GetAll<TankTest.DAL.Entities.Operator>(SessionAction.End);
                Assert.Empty(manager.GetAll<TankTest.DAL.Entities.Operator>(SessionAction.BeginAndEnd));
            }
        }

        /// <summary>
        /// Builds the report document for the tank: number from NextReportNum 42 and prefix 1234,
        /// template copied next to the device file, the selected test and reference per channel,
        /// their detail rows, and the tank test detail.
        /// </summary>
        private static ReportDocument ReportFor(string file, TreeNode tank, bool isGARRALIA340)
        {
            Report report = new Report { SiteName = "North depot", SiteAddress = "1 Tank Road", Operator = "Ann" };
            new ReportController(new UserConfig { NextReportNum = 42 }).InitReport(report, "1234");
            // GeneratedOn is fixed so that the verification date in the document is known in
            // advance.
            ReportDocument document = new ReportDocument(report) { TreeNodeId = tank.Id, GeneratedOn = new DateTime(2020, 5, 6, 10, 0, 0) };
            document.TemplateFilePath = Path.Combine(Path.GetDirectoryName(file), "template.docx");
            // The shipped template bytes are written afresh for each run.
            File.WriteAllBytes(document.TemplateFilePath, TemplateConfig.Items.Single().DefaultFile);
            document.SummaryRecordBlack = tank.GetSelectedMeasurement(MeasurementCategory.MTTTest, SensorChannel.Black);
            document.SummaryRecordRed = tank.GetSelectedMeasurement(MeasurementCategory.MTTTest, SensorChannel.Red);
            document.ReferenceBlack = tank.GetSelectedMeasurement(MeasurementCategory.MTTReference, SensorChannel.Black);
            document.ReferenceRed = tank.GetSelectedMeasurement(MeasurementCategory.MTTReference, SensorChannel.Red);
            // GARRALIA340 details come from the test's RMS values; TALLALIN details come from the
            // file's rows in the summary's time window, together with the summary.
            document.MeasurementsBlack = isGARRALIA340 ? ReportController.GetGARRALIA340MeasurementDetails(document.SummaryRecordBlack) : ReportController.GetMeasurementDetails(file, document.SummaryRecordBlack);
            document.MeasurementsRed = isGARRALIA340 ? ReportController.GetGARRALIA340MeasurementDetails(document.SummaryRecordRed) : ReportController.GetMeasurementDetails(file, document.SummaryRecordRed);
            // Null for the TALLALIN file, which has no tank test detail, so the tank fields come
            // out empty.
            document.TankTestDetails = ReportController.GetTankTestDetail(tank.TankTestDetails, tank.Id);
            return document;
        }

        /// <summary>
        /// Runs the action on this thread and closes each message box it shows.
        /// </summary>
        private static void CloseMessageBoxes(Action action)
        {
            // OpenForms is copied to a list first, because closing a form changes that collection.
            EventHandler close = (s, e) => { foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Close(); };
            // While the action runs, every form open at an Idle event is closed. Removing the
            // handler in finally stops this even when the action throws.
            Application.Idle += close;
            try { action(); }
            finally { Application.Idle -= close; }
        }
    }
}
