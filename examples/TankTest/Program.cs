// Example of the TankTest library's jobs on data it creates itself: for a TALLALIN and a
// GARRALIA340 device it writes a device database with nodes and measurements, reads the tree,
// selects the last measurements, numbers a report and writes its Word report from the
// installed template. Run with MONO_IOMAP=all and PUBLIC set to a writable folder.
using System;
using System.IO;
using System.Linq;
using NHibernate;
using TankTest.BAL;
using TankTest.Common;
using TankTest.Common.Enums;
using TankTest.DAL;
using TankTest.Document;

namespace TankTest.Example
{
    static class Program
    {
        static void Main()
        {
            Settings.InitCultureInfo("en-US");
            // The data layer echoes its SQL to standard output; the example shows its own lines only.
            TextWriter console = Console.Out;
            // Console.Out is read into console above, before this swap, so the example's own lines
            // still reach the real output. Swapping the two steps would send those lines to the
            // null writer as well.
            Console.SetOut(TextWriter.Null);
            // If PUBLIC is not set, GetEnvironmentVariable returns null and Path.Combine throws
            // ArgumentNullException before anything is written.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("PUBLIC"), "TankTestExample");

            // First throws InvalidOperationException when no template is returned, and the cast
            // throws when the first item is not a ReportTemplate.
            ReportTemplate template = (ReportTemplate)TemplateRepository.Get().First();
            console.WriteLine("Installed template: " + template.FileName);

            // The pass with false comes first, so the TALLALIN database and report are made before
            // the GARRALIA340 ones. Each device gets its own subfolder under folder.
            foreach (bool isGARRALIA340 in new[] { false, true })
            {
                string device = isGARRALIA340 ? "GARRALIA340" : "TALLALIN";
                string dbFile = Path.Combine(folder, device, isGARRALIA340 ? Settings.GARRALIA340DeviceDatabaseName : Settings.DeviceDatabaseName);
                // CreateDirectory also creates missing parent folders and does nothing when the
                // folder already exists, so the example can be run again.
                Directory.CreateDirectory(Path.GetDirectoryName(dbFile));
                CreateDeviceDatabase(dbFile, isGARRALIA340);
                console.WriteLine();
                console.WriteLine(device + " device database: " + dbFile);

                TreeNodeList tree = MeasurementController.GetData(dbFile, true);
                foreach (TreeNode node in tree.AllItems)
                {
                    console.WriteLine("{0}{1} (key {2}): {3} measurements", new string(' ', 2 * node.Depth + 2), node.Name, node.Key, node.Measurements.Count);
                }

                tree.SelectLastMeasurements();
                // Single throws unless exactly one node comes back. CreateDeviceDatabase puts
                // exactly one tank, Key 1, under the site.
                TreeNode tank = tree.GetLevel1Parents().Single();
                Report report = new Report { GeneratedOn = DateTime.Now, SiteName = "North depot", SiteAddress = "1 Tank Road, Harbour Town", Operator = "A. Example" };
                new ReportController(UserConfigController.GetData()).InitReport(report, "100234");

                ReportDocument document = new ReportDocument(report) { TreeNodeId = tank.Id, GeneratedOn = report.GeneratedOn, TemplateFilePath = template.FullPath };
                document.SummaryRecordBlack = tank.GetSelectedMeasurement(MeasurementCategory.MTTTest, SensorChannel.Black);
                document.SummaryRecordRed = tank.GetSelectedMeasurement(MeasurementCategory.MTTTest, SensorChannel.Red);
                document.ReferenceBlack = tank.GetSelectedMeasurement(MeasurementCategory.MTTReference, SensorChannel.Black);
                document.ReferenceRed = tank.GetSelectedMeasurement(MeasurementCategory.MTTReference, SensorChannel.Red);
                // GARRALIA340 details are taken from the summary record itself, whose readings sit
                // in its RMSValues string. TALLALIN details are read from dbFile, where
                // CreateDeviceDatabase stores one TestMeasurement row per second.
                document.MeasurementsBlack = isGARRALIA340 ? ReportController.GetGARRALIA340MeasurementDetails(document.SummaryRecordBlack) : ReportController.GetMeasurementDetails(dbFile, document.SummaryRecordBlack);
                document.MeasurementsRed = isGARRALIA340 ? ReportController.GetGARRALIA340MeasurementDetails(document.SummaryRecordRed) : ReportController.GetMeasurementDetails(dbFile, document.SummaryRecordRed);
                document.TankTestDetails = ReportController.GetTankTestDetail(tank.TankTestDetails, tank.Id);
                // Reading RecordedOn throws NullReferenceException if any of the four selections
                // came back null.
                console.WriteLine("  selected: black test {0}, red test {1}, black reference {2}, red reference {3}",
                    document.SummaryRecordBlack.RecordedOn.ToString("g"), document.SummaryRecordRed.RecordedOn.ToString("g"), document.ReferenceBlack.RecordedOn.ToString("g"), document.ReferenceRed.RecordedOn.ToString("g"));

                string reportFile = Path.Combine(folder, "Reports", document.FileName);
                Directory.CreateDirectory(Path.GetDirectoryName(reportFile));
                // The Word file is written first, and the report is saved only afterwards, by a
                // second controller built with the report.
                File.WriteAllBytes(reportFile, new ReportGenerator(document, isGARRALIA340).GenerateDocument());
                new ReportController(UserConfigController.GetData(), report).Save();
                console.WriteLine("  report {0} ({1}): {2}", document.DocumentNum, document.DetermineIfTight() ? "tight" : "not tight", reportFile);
            }
        }

        /// <summary>
        /// A site with one tank (Key 1), its test node (Key 5) and reference node (Key 6); a black
        /// and a red reference, an older and a last black and red test.
        /// </summary>
        static void CreateDeviceDatabase(string dbFile, bool isGARRALIA340)
        {
            // The seed 7 makes the readings repeat from one run of the example to the next. Both
            // device passes also start from the same sequence, but they diverge after the first
            // run, because a TALLALIN run draws 45 numbers and a GARRALIA340 run draws 90.
            DateTime day = new DateTime(2024, 3, 12, 9, 0, 0);
            Random random = new Random(7);

            // Everything is saved in one transaction. If an exception ends the block before
            // Commit, the transaction is disposed uncommitted and none of these rows are stored.
            using (ISessionFactory factory = TankTestDomain.CleanSessionFactory(dbFile))
            using (ISession session = factory.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // Save returns the generated identifier, which is cast to int and used as
                // ParentId. The tree is site (Key 0), then tank (Key 1), then the tests (Key 5)
                // and references (Key 6) nodes.
                int site = (int)session.Save(new TreeNode { Name = "North depot", Key = 0 });
                int tank = (int)session.Save(new TreeNode { Name = "Tank 1 (diesel)", ParentId = site, Key = 1 });
                int tests = (int)session.Save(new TreeNode { Name = "Tank 1 tests", ParentId = tank, Key = 5 });
                int references = (int)session.Save(new TreeNode { Name = "Tank 1 references", ParentId = tank, Key = 6 });
                if (isGARRALIA340)
                {
                    // Only the GARRALIA340 database gets a TankTestDetail, and it is tied to the
                    // tank node.
                    session.Save(new TankTestDetail { TankNodeId = tank, TankNodeName = "Tank 1 (diesel)", TankTestModeFinished = true, LeakSimulatorUsed = true, TankDiameterBefore = 2500, TankDiameterAfter = 2500, LiquidHeightBefore = 1830, LiquidHeightAfter = 1826, WaterHeightBefore = 12, WaterHeightAfter = 12, DepressionBefore = 150, DepressionAfter = 148 });
                }

                foreach (string sensor in new[] { "0x0214", "0x0215" })
                {
                    // Sensor 0x0214 uses reference 30 and 0x0215 uses 36. Every reading of that
                    // sensor is built around this value.
                    float reference = sensor == "0x0214" ? 30 : 36;
                    // There is one reference per sensor, recorded at day. With day at 9:00, its
                    // FilePath comes out as "rf" + "0900" + ".wav", that is "rf0900.wav".
                    session.Save(Measurement(new ReferenceMeasurement(), references, sensor, day, reference, "rf"));
                    for (int run = 0; run < 2; run++)
                    {
                        // readings of one test: every second (TALLALIN) or half second (GARRALIA340)
                        DateTime start = day.AddHours(1 + run).AddMinutes(sensor == "0x0214" ? 0 : 30);
                        // the last red test of the GARRALIA340 rises above the safety limit (a leak signal)
                        float rise = isGARRALIA340 && sensor == "0x0215" && run == 1 ? 0.05f : 0;
                        // Each reading is reference − 1.5 + rise·i plus a random 0.0 to 2.5 in
                        // steps of 0.1. For sensor 0x0214 without rise, readings fall in 28.5 to
                        // 31.0. For the last GARRALIA340 red run, rise·i reaches 0.05·89 = 4.45,
                        // so the last readings can climb to 36 − 1.5 + 4.45 + 2.5 = 41.45.
                        float[] rms = Enumerable.Range(0, isGARRALIA340 ? 90 : 45).Select(i => reference - 1.5f + rise * i + (float)Math.Round(random.NextDouble() * 2.5, 1)).ToArray();
                        if (isGARRALIA340)
                        {
                            // The test start times work out to 10:00 and 11:00 for black and 10:30
                            // and 11:30 for red. The measurement's Rms is the highest reading of
                            // its run.
                            DynamicMeasurement test = Measurement(new DynamicMeasurement(), tests, sensor, start, rms.Max(), "ts");
                            test.MeasurementCategory = MeasurementCategory.DynamicPressure;
                            // This replaces the empty RMSValues set by Measurement. The continue
                            // below then skips the TALLALIN rows.
                            test.RMSValues = string.Join(";", rms);
                            session.Save(test);
                            continue;
                        }
                        // A null prefix leaves FilePath null. The duration of 60 set by
                        // Measurement is overwritten with the reading count, 45.
                        TestMeasurementSummary summary = Measurement(new TestMeasurementSummary(), tests, sensor, start, rms.Max(), null);
                        summary.DurationInSeconds = rms.Length;
                        session.Save(summary);
                        for (int i = 0; i < rms.Length; i++)
                        {
                            TestMeasurement detail = Measurement(new TestMeasurement(), tests, sensor, start.AddSeconds(i + 1), rms[i], null);
                            detail.MeasurementSummaryId = summary.Id;
                            // summary was saved before this loop, so summary.Id already holds its
                            // identifier. The detail rows fall one second apart, starting one
                            // second after start.
                            session.Save(detail);
                        }
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Fills the fields that all measurement kinds share and returns the same object with its
        /// own type, so callers can go on setting fields of that subtype. DurationInSeconds is set
        /// to 60 and RMSValues to an empty string as defaults; callers may overwrite them.
        /// </summary>
        static T Measurement<T>(T m, int node, string sensor, DateTime on, float rms, string wavePrefix) where T : MeasurementBase
        {
            m.TreeNodeId = node;
            m.SensorSoftId = sensor;
            m.DeviceSerialNr = 61207;
            // The sensor serial follows the sensor id: 0x0214 gives 5012 and 0x0215 gives 5013.
            // The device serial is the same for every measurement.
            m.SensorSerialNr = sensor == "0x0214" ? 5012 : 5013;
            m.RecordedOn = on;
            m.Rms = rms;
            m.DurationInSeconds = 60;
            m.EquipmentCalibrationDate = new DateTime(2023, 11, 20);
            m.FilePath = wavePrefix == null ? null : wavePrefix + on.ToString("HHmm") + ".wav";
            m.RMSValues = "";
            return m;
        }
    }
}
