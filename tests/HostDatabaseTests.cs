/*
 * Stores downloads, user configuration, report documents and operators through the host-side
 * controllers, then reads each back to check what the stored data yields. Inputs come from
 * DeviceFile: a fixed time T0, the Tank tree node id and, for operators, a database file made by
 * DeviceFile.Create.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TankTest.BAL;
using TankTest.Common;
using TankTest.Common.Enums;
using TankTest.Common.Interfaces;
using TankTest.DAL.Entities;
using Operator = TankTest.DAL.Entities.Operator;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>The host database is one file per process (Settings.DataFolder): these tests run one at a time.</summary>
    [Collection("TankTest")]
    public class HostDatabaseTests
    {
        [Fact]
        public void DownloadIsStoredWithItsReports()
        {
            var report = new Report { GeneratedOn = DeviceFile.T0, DocumentNumBase = "7-00003", SiteName = "Depot" };
            DownloadController.Save(new Download { DbFile = "tanktest.db", FolderName = "dl-one", EquipmentNr = 99, DownloadedOn = DeviceFile.T0, Reports = new List<IReport> { report } });

            IDownload stored = DownloadController.GetData().Single(d => d.FolderName == "dl-one");
            // GetDbPath joins Settings.DataFolder, the download's folder name and its database
            // file name.
            Assert.Equal(Path.Combine(Settings.DataFolder, "dl-one", "tanktest.db"), stored.GetDbPath());
            // The summary is the document number base, two spaces and the site name, then a
            // newline: '7-00003  Depot'.
            Assert.Equal("7-00003  Depot" + System.Environment.NewLine, stored.GetReportSummary);
        }

        [Fact]
        public void UserConfigFirstRunStoresTheDefaultAndLaterRunsReadIt()
        {
            // These asserts expect the defaults -1 and 'en-US', so they hold only while no config
            // has yet been saved in this process's database.
            IUserConfig config = UserConfigController.GetData();
            Assert.Equal(-1, config.NextReportNum);
            Assert.Equal("en-US", config.UICulture);

            config.UICulture = null;
            UserConfigController.Save(config);
            // A null culture is stored and read back as 'en', not as null or as 'en-US'.
            Assert.Equal("en", UserConfigController.GetData().UICulture);
        }

        [Fact]
        public void ReportDocumentIsStoredWithItsReport()
        {
            var report = new Report { GeneratedOn = DeviceFile.T0, DocumentNumBase = "7-00004" };
            // The report is saved first, so the document below points at a stored report.
            new ReportController(UserConfigController.GetDefault(), report).Save();
            var document = new ReportDocument(report) { TreeNodeId = DeviceFile.Tank, Type = ReportDocumentType.TestResult, GeneratedOn = DeviceFile.T0 };
            ReportDocumentProxy.Save(document);

            ReportDocument stored = ReportDocumentProxy.GetData().Single(d => d.Id == document.Id);
            // The document number is the report's base plus a two-digit suffix: '7-00004' becomes
            // '7-00004.01'.
            Assert.Equal("7-00004.01", stored.DocumentNum);
            Assert.Equal(ReportDocumentType.TestResult, stored.Type);
            Assert.Equal(report.Id, stored.Report.Id);
        }

        [Fact]
        public void OperatorIsStoredInTheHostDatabase()
        {
            string file = DeviceFile.Create("tanktest.db");
            // Operator here is the DAL entity from the alias at the top. Its static Save takes the
            // database file and a TankTest.Common.Operator record.
            Operator.Save(file, new TankTest.Common.Operator { Name = "Ann Smith", CertificateNum = "C-17", CertifiedTill = DeviceFile.T0, Active = 1 });

            Assert.Contains(Operator.GetData(file), o => o.Name == "Ann Smith" && o.CertificateNum == "C-17");
        }
    }
}
