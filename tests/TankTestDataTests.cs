/*
 * Tests how MeasurementController and TreeNodeController read device files built by DeviceFile.
 * DeviceFile makes two layouts: tanktest.db, with summary and dynamic tables, and File340, with
 * dynamic rows carrying per-step RMS values plus a tank test detail. It saves the nodes in one
 * transaction, then writes the measurements through MeasurementController.Save, with each row's
 * time given as whole hours after T0. The Tank, TestNode and RefNode constants assume the nodes
 * get Ids 1 to 4 in save order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TankTest.BAL;
using TankTest.Common;
using TankTest.Common.Enums;
using TankTest.Common.Helpers;
using TankTest.DAL;
using Xunit;

namespace MelviVik.Tests
{
    [Collection("TankTest")]
    public class TankTestDataTests
    {
        /// <summary>
        /// This exact name is what switches DeviceFile.Create to the dynamic layout.
        /// </summary>
        public const string File340 = "garralia280_tanktest.db";

        [Theory]
        [InlineData("tanktest.db")]
        [InlineData(File340)]
        public void MeasurementTreeHangsEachMeasurementUnderItsNode(string name)
        {
            TreeNodeList tree = MeasurementController.GetData(DeviceFile.Create(name), true);

            // The root has one child, the tank, at Depth 1.
            TreeNode tank = Assert.Single(Assert.Single(tree.Items).Children.Items);
            Assert.Equal(1, tank.Depth);
            TreeNode test = tank.Children.Items.Single(n => n.Key == 5), reference = tank.Children.Items.Single(n => n.Key == 6);
            Assert.Equal(2, reference.Measurements.Count);
            Assert.All(reference.Measurements, m => Assert.Equal(MeasurementCategory.MTTReference, m.MeasurementCategory));
            Assert.All(test.Measurements, m => Assert.Equal(DeviceFile.TestNode, m.TreeNodeId));
            // the dynamic row of an unknown sensor (and on the 340 a row of another mode) is left out
            Assert.Equal(name == File340 ? 3 : 4, test.Measurements.Count);
            Assert.Equal(name == File340 ? 1 : 0, tank.TankTestDetails.Count);
        }

        [Fact]
        public void RecursiveJoinGivesEachNodeItsIndexAmongItsSiblings()
        {
            var nodes = new[] { new TreeNode { Id = 1 }, new TreeNode { Id = 2, ParentId = 1 }, new TreeNode { Id = 3, ParentId = 1 } };
            // The root is node 1, whose ParentId 0 matches no Id. Each child gets its index among
            // its siblings (2 gets 0, 3 gets 1), and each parent's selector receives its
            // children's results.
            Assert.Equal("1:0(2:0(),3:1())", nodes.RecursiveJoin(n => n.Id, n => n.ParentId, (TreeNode n, int index, IEnumerable<string> children) => n.Id + ":" + index + "(" + string.Join(",", children) + ")").Single());
        }

        [Theory]
        [InlineData("tanktest.db", 4)]
        [InlineData(File340, 3)] // no summary table: the newest dynamic row
        public void LastMeasurementIsTheNewestOfAllTablesAndSaveAddsANewerOne(string name, int lastHour)
        {
            string file = DeviceFile.Create(name);
            // tanktest.db's newest row is the hour-4 dynamic row on 0x0999, and File340's is the
            // hour-3 Other row. Both count here even though the tree leaves them out.
            Assert.Equal(DeviceFile.T0.AddHours(lastHour), MeasurementController.GetLastMeasurement(file).RecordedOn);

            // A reference at hour 5 is newer than every row, so it becomes the last measurement
            // whatever table it is in.
            MeasurementController.Save(file, DeviceFile.M<ReferenceMeasurement>(DeviceFile.RefNode, "0x0214", 5, 9));

            var last = MeasurementController.GetLastMeasurement(file);
            Assert.IsType<ReferenceMeasurement>(last);
            Assert.Equal(DeviceFile.T0.AddHours(5), last.RecordedOn);
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("Test", false)]   // a Key 5 node named "Test"
        [InlineData("noref", false)]  // a Key 1 node without a Key 6 child
        [InlineData("notest", false)] // a Key 1 node without a Key 5 child
        public void TreeStructureCheck(string fault, bool valid)
        {
            string file = DeviceFile.Create("tanktest.db", fault);
            Assert.Equal(valid, TreeNodeController.HasValidTreeNodeStructure(file));
        }
    }

    /// <summary>Device files with root > tank (Key 1) > test node (Key 5) + reference node (Key 6).</summary>
    static class DeviceFile
    {
        /// <summary>
        /// Base time for all rows; each row's time is T0 plus a whole number of hours.
        /// </summary>
        public static readonly DateTime T0 = new DateTime(2021, 5, 1, 10, 0, 0);
        /// <summary>
        /// Ids the nodes get in save order when no fault is given: Site 1, tank 2, test node 3,
        /// reference node 4.
        /// </summary>
        public const int Tank = 2, TestNode = 3, RefNode = 4;

        public static string Create(string name, string fault = null)
        {
            string file = TestFiles.NewDbFile(name);
            bool is340 = name == TankTestDataTests.File340;
            using (var factory = TankTestDomain.CleanSessionFactory(file))
            using (var session = factory.OpenSession())
            using (var tx = session.BeginTransaction())
            {
                session.Save(new TreeNode { Name = "Site", Key = 0 });
                // ParentId 1 is the site's Id.
                session.Save(new TreeNode { Name = "Tank 1", ParentId = 1, Key = 1 });
                if (fault != "notest") session.Save(new TreeNode { Name = fault == "Test" ? "Test" : "T", ParentId = Tank, Key = 5 });
                if (fault != "noref") session.Save(new TreeNode { Name = "R", ParentId = Tank, Key = 6 });
                if (is340)
                    session.Save(new TankTestDetail { TankNodeId = Tank, TankNodeName = "Tank 1", RefRmsBlack = 10, TestRmsBlack = 2 });
                tx.Commit();
            }
            // Measurements are saved after the commit, each with its own controller Save call
            // rather than through this session.
            foreach (var m in new MeasurementBase[] {
                M<ReferenceMeasurement>(RefNode, "0x0214", 1, 10), M<ReferenceMeasurement>(RefNode, "0x0215", 1, 11) })
                MeasurementController.Save(file, m);
            if (is340)
            {
                // Each RMS value string holds one reading per step. The hour-3 row is put in the
                // Other category.
                foreach (var m in new[] { Dyn("0x0214", 0, 4, "1.5;2.5;3"), Dyn("0x0214", 2, 6, "6"), Dyn("0x0215", 2, 7, "7"), Dyn("0x0214", 3, 1, "1", MeasurementCategory.Other) })
                    MeasurementController.Save(file, m);
            }
            else
            {
                // The two hour-2 summaries are the last 0x0214 and 0x0215 tests. The 0x0999 row is
                // the one the tree leaves out.
                foreach (var m in new MeasurementBase[] {
                    M<TestMeasurementSummary>(TestNode, "0x0214", 0, 4), M<TestMeasurementSummary>(TestNode, "0x0214", 2, 6),
                    M<TestMeasurementSummary>(TestNode, "0x0215", 2, 7), M<DynamicMeasurement>(TestNode, "0x0214", 3, 1),
                    M<DynamicMeasurement>(TestNode, "0x0999", 4, 1) })
                    MeasurementController.Save(file, m);
            }
            return file;
        }

        public static T M<T>(int node, string sensor, int hour, float rms) where T : MeasurementBase, new()
        {
            // Every row gets DurationInSeconds 60 and a FilePath; no device or sensor serial
            // numbers are set.
            return new T { TreeNodeId = node, SensorSoftId = sensor, RecordedOn = T0.AddHours(hour), Rms = rms, DurationInSeconds = 60, FilePath = "m.wav" };
        }

        /// <summary>
        /// A dynamic row on the test node, in the DynamicPressure category unless one is given.
        /// </summary>
        static DynamicMeasurement Dyn(string sensor, int hour, float rms, string rmsValues, MeasurementCategory category = MeasurementCategory.DynamicPressure)
        {
            var m = M<DynamicMeasurement>(TestNode, sensor, hour, rms);
            m.MeasurementCategory = category;
            m.RMSValues = rmsValues;
            return m;
        }
    }
}
