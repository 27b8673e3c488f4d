/*
 * Tests report and document numbering, the tightness verdict and how detail rows are gathered for
 * a report. The numbering tests go through static ReportController members backed by the stored
 * reports, so the first one reads the last increment before saving and checks against it. The
 * detail tests build device files with DeviceFile and read them back through MeasurementController
 * and ReportController.
 */
using System;
using System.Linq;
using TankTest.BAL;
using TankTest.Common;
using TankTest.Common.Interfaces;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// Being in the TankTest collection, these tests run one after another with the other classes
    /// in it, which use the same static controllers and the same test files.
    /// </summary>
    [Collection("TankTest")]
    public class ReportNumberingTests
    {
        [Fact]
        public void NewReportTakesTheNumberAfterTheLastStoredOne()
        {
            var controller = new ReportController(UserConfigController.GetDefault());
            // Read before saving, so the expected number holds however many reports earlier tests
            // have stored.
            int last = ReportController.GetLastReportNumIncrement();
            var report = new Report { GeneratedOn = DateTime.Now, SiteName = "Depot" };

            controller.InitReport(report, "4711");
            controller.Save();

            // The base is the prefix, a dash and the increment in five digits: with a last
            // increment of 41 it is 4711-00042.
            Assert.Equal("4711-" + (last + 1).ToString("D5"), report.DocumentNumBase);
            Assert.Equal(last + 1, ReportController.GetLastReportNumIncrement());
            Assert.Contains(ReportController.GetData(), r => r.DocumentNumBase == report.DocumentNumBase);
        }

        [Theory]
        [InlineData(true, "4711-00042")]
        [InlineData(false, "00042")]
        public void UserOverrideSetsTheNextReportNumber(bool includePrefix, string expected)
        {
            // The controller is only built for the NextReportNum it is given. The static
            // GetNextReportNum then returns 42 in five digits, with the prefix and a dash only
            // when includePrefix is true.
            new ReportController(new UserConfig { NextReportNum = 42 });
            Assert.Equal(expected, ReportController.GetNextReportNum(includePrefix, "4711", true));
        }

        [Theory]
        [InlineData("4711-00007", 7)]
        [InlineData("00009", 9)]
        [InlineData("draft", 0)]
        public void LastIncrementIsTheNumberPartOfTheNewestReport(string numBase, int expected)
        {
            // The increment is the number after the dash, or the whole base when there is no dash.
            // A base with no number, such as "draft", gives 0.
            new ReportController(UserConfigController.GetDefault(), new Report { GeneratedOn = DateTime.Now, DocumentNumBase = numBase }).Save();
            Assert.Equal(expected, ReportController.GetLastReportNumIncrement());
        }

        [Fact]
        public void DocumentsOfAReportAreNumberedInOrder()
        {
            var report = new Report { DocumentNumBase = "4711-00042" };
            // Each ReportDocument made from the same report takes the next two-digit suffix, .01
            // to .03.
            var documents = Enumerable.Range(0, 3).Select(_ => new ReportDocument(report)).ToList();

            Assert.Equal(new[] { "4711-00042.01", "4711-00042.02", "4711-00042.03" }, documents.Select(d => d.DocumentNum));
            // The file name wraps the document number as "TankTest Report " + number + ".docx".
            Assert.Equal("TankTest Report 4711-00042.03.docx", documents[2].FileName);
        }

        [Theory]
        [InlineData(12f, 10f, 5f, true)]    // black test at reference + tolerance
        [InlineData(12.5f, 10f, 5f, false)] // black test above
        [InlineData(12.5f, null, 5f, false)] // no black reference
        [InlineData(5f, 10f, 12.5f, false)] // red test above
        public void TightnessComparesTestsWithTheirReference(float black, float? reference, float red, bool tight)
        {
            // With a reference of 10, a test Rms of 12 passes and 12.5 fails on either channel,
            // and a missing black reference fails outright.
            var document = new ReportDocument
            {
                MeasurementsBlack = new IMeasurementBase[] { new MeasurementBase { Rms = black } },
                MeasurementsRed = new IMeasurementBase[] { new MeasurementBase { Rms = red } },
                ReferenceBlack = reference == null ? null : new ReferenceMeasurement { Rms = reference.Value },
                ReferenceRed = new ReferenceMeasurement { Rms = 10 },
            };
            Assert.Equal(tight, document.DetermineIfTight());
        }

        [Fact]
        public void MeasurementDetailsAreTheRowsOfTheSummaryTime()
        {
            // Fresh tanktest.db. The summary is given hour 6, later than every row Create wrote,
            // and M sets its DurationInSeconds to 60.
            string file = DeviceFile.Create("tanktest.db");
            var summary = DeviceFile.M<TestMeasurementSummary>(DeviceFile.TestNode, "0x0214", 6, 6);
            MeasurementController.Save(file, summary);
            // Rows at 0, 30 and 60 seconds after the summary are counted and the row at 61 is not.
            // The window therefore runs from the summary time to 60 seconds later, both ends
            // included, and the summary itself is added to the result.
            foreach (int second in new[] { 0, 30, 60, 61 })
                MeasurementController.Save(file, new TestMeasurement { TreeNodeId = DeviceFile.TestNode, SensorSoftId = "0x0214", RecordedOn = summary.RecordedOn.AddSeconds(second), MeasurementSummaryId = summary.Id });

            var details = ReportController.GetMeasurementDetails(file, summary);

            Assert.Equal(3, details.OfType<TestMeasurement>().Count());
            Assert.Contains(details, m => m.Id == summary.Id);
        }

        [Fact]
        public void GARRALIA340DetailsComeFromTheRmsValuesOfTheTest()
        {
            // The single tank of a File340 file; its Tests include the dynamic row whose readings
            // are 1.5, 2.5 and 3.
            TreeNode tank = MeasurementController.GetData(DeviceFile.Create(TankTestDataTests.File340), true).GetLevel1Parents().Single();
            IMeasurementBase test = tank.Tests.Single(m => m.RMSValues == "1.5;2.5;3");

            // One detail per semicolon-separated value of RMSValues, kept in order.
            Assert.Equal(new[] { 1.5f, 2.5f, 3f }, ReportController.GetGARRALIA340MeasurementDetails(test).Select(m => m.Rms));
            // Details are found by tank node Id. DeviceFile saved RefRmsBlack 10 on the tank, and
            // the test node's Id has no detail, so that lookup gives null.
            Assert.Equal(10, ReportController.GetTankTestDetail(tank.TankTestDetails, tank.Id).RefRmsBlack);
            Assert.Null(ReportController.GetTankTestDetail(tank.TankTestDetails, DeviceFile.TestNode));
        }
    }
}
