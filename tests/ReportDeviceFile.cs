/*
 * Builds a device database for the Word report tests in one NHibernate session and one
 * transaction. Create saves the tree nodes first and reads each Id straight after Save, so
 * children can point at their parents. It then saves references and, depending on the flag, either
 * dynamic rows with a tank test detail or summary runs with detail rows. It commits once at the
 * end. Node, Run and Measure fill and save the entities. Measure sets the fields every row shares,
 * and Run saves a summary before its details so each detail can carry the summary's Id.
 */
using System;
using NHibernate;
using TankTest.Common;
using TankTest.Common.Enums;
using TankTest.DAL;

namespace MelviVik.Tests
{
    /// <summary>
    /// Writes a clean device database: a site, one tank (Key 1) with a test node (Key 5) and a
    /// reference node (Key 6), a black and a red reference, an older black test and the last black
    /// and red tests (TALLALIN: summaries with detail rows; GARRALIA340: dynamic rows with their RMS
    /// values, plus the tank test details).
    /// </summary>
    static class ReportDeviceFile
    {
        /// <summary>
        /// Calibration date given to every row that Measure builds. The report test reads it back
        /// as the device calibration date.
        /// </summary>
        static readonly DateTime Calibrated = new DateTime(2019, 12, 1);

        public static void Create(string file, bool isGARRALIA340)
        {
            using (ISessionFactory factory = TankTestDomain.CleanSessionFactory(file))
            using (ISession session = factory.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // Node Keys are 0 for the site, 1 for the tank, 5 for the tests node and 6 for the
                // references node. Each child takes its parent's Id, which Save has filled in.
                TreeNode site = Node(session, "North depot", 0, 0);
                TreeNode tank = Node(session, "Tank 1", site.Id, 1);
                int tests = Node(session, "Tank 1 tests", tank.Id, 5).Id;
                int references = Node(session, "Tank 1 references", tank.Id, 6).Id;

                // One reference per sensor soft id. In the report test, rows on 0x0214 end up in
                // the black channel and rows on 0x0215 (sensor 8002) in the red one.
                session.Save(Measure(new ReferenceMeasurement(), references, "0x0214", 8001, new DateTime(2020, 5, 4, 9, 0, 0), 30, "30;30"));
                session.Save(Measure(new ReferenceMeasurement(), references, "0x0215", 8002, new DateTime(2020, 5, 4, 9, 10, 0), 40, "40;40"));
                if (isGARRALIA340)
                {
                    // Dynamic rows keep their per-step readings in RMSValues as a semicolon list.
                    // Measure gives each one a wav file name built from its time and marks it as
                    // dynamic pressure.
                    session.Save(Measure(new DynamicMeasurement(), tests, "0x0214", 8001, new DateTime(2020, 5, 5, 11, 0, 0), 50, "50;50"));
                    // The last black test has Rms 30 with readings 29, 30 and 31, which are the
                    // three points the report's black chart shows.
                    session.Save(Measure(new DynamicMeasurement(), tests, "0x0214", 8001, new DateTime(2020, 5, 6, 11, 0, 0), 30, "29;30;31"));
                    session.Save(Measure(new DynamicMeasurement(), tests, "0x0215", 8002, new DateTime(2020, 5, 6, 11, 30, 0), 45, "40;45;41"));
                    // The detail hangs on the tank's Id, where GetTankTestDetail looks it up. The
                    // report test reads diameter 2500, depression after 17 and the leak simulator
                    // box from this row.
                    session.Save(new TankTestDetail { TankNodeId = tank.Id, TankNodeName = "Tank 1", TankTestModeFinished = true, LeakSimulatorUsed = true, TankDiameterBefore = 2500, TankDiameterAfter = 2500, LiquidHeightBefore = 1200, LiquidHeightAfter = 1190, DepressionBefore = 15, DepressionAfter = 17 });
                }
                else
                {
                    // The older black summary has no detail rows and no RMS values, so Measure
                    // leaves its FilePath null.
                    session.Save(Measure(new TestMeasurementSummary(), tests, "0x0214", 8001, new DateTime(2020, 5, 5, 11, 0, 0), 50, null));
                    // Readings 29, 30 and 31 give a summary with Rms 31 (the last reading) and a
                    // duration of 3 seconds.
                    Run(session, tests, "0x0214", 8001, new DateTime(2020, 5, 6, 11, 0, 0), 29, 30, 31);
                    Run(session, tests, "0x0215", 8002, new DateTime(2020, 5, 6, 11, 30, 0), 40, 41, 41);
                }
                // Nothing is stored until this commit. An exception before it leaves the
                // transaction to be disposed uncommitted, which rolls it back.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Saves the node so that its Id is filled before the caller uses it as a ParentId.
        /// </summary>
        static TreeNode Node(ISession session, string name, int parentId, int key)
        {
            TreeNode node = new TreeNode { Name = name, ParentId = parentId, Key = key };
            session.Save(node);
            return node;
        }

        /// <summary>
        /// A TALLALIN test: its summary (the last reading) and one detail row per second.
        /// </summary>
        static void Run(ISession session, int node, string softId, int sensor, DateTime start, params float[] rms)
        {
            // rms must hold at least one value; an empty array throws at rms[rms.Length - 1].
            TestMeasurementSummary summary = Measure(new TestMeasurementSummary(), node, softId, sensor, start, rms[rms.Length - 1], null);
            // One second per reading.
            summary.DurationInSeconds = rms.Length;
            // Saved first so its Id exists when it is put on each detail row.
            session.Save(summary);
            for (int i = 0; i < rms.Length; i++)
            {
                // Detail i is recorded i + 1 seconds after start. With a start of 11:00:00, the
                // three readings fall at 11:00:01, 11:00:02 and 11:00:03, all after the summary.
                TestMeasurement detail = Measure(new TestMeasurement(), node, softId, sensor, start.AddSeconds(i + 1), rms[i], null);
                detail.MeasurementSummaryId = summary.Id;
                session.Save(detail);
            }
        }

        /// <summary>
        /// Fills the fields common to all measurement types and returns the same object, so a
        /// caller can set more fields before saving it.
        /// </summary>
        static T Measure<T>(T m, int node, string softId, int sensor, DateTime on, float rms, string rmsValues) where T : MeasurementBase
        {
            m.TreeNodeId = node;
            m.SensorSoftId = softId;
            // All rows share one device serial number, which the report shows as the device id.
            m.DeviceSerialNr = 7001;
            m.SensorSerialNr = sensor;
            m.RecordedOn = on;
            m.Rms = rms;
            m.EquipmentCalibrationDate = Calibrated;
            m.RMSValues = rmsValues;
            // A row with RMS values gets a file name from its time (11:30 gives "rec1130.wav"); a
            // row without them gets none.
            m.FilePath = rmsValues == null ? null : "rec" + on.ToString("HHmm") + ".wav";
            // Only dynamic rows are given a category here; the other types keep the one they
            // already have.
            if (m is DynamicMeasurement) m.MeasurementCategory = MeasurementCategory.DynamicPressure;
            return m;
        }
    }
}
