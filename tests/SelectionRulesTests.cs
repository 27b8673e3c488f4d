/*
 * Tests selection over a loaded measurement tree: which rows SelectLastMeasurements picks on each
 * kind of device file, when VerifySelection refuses a selection, and whether moving a measurement
 * to another node survives a save and a reload. Each test builds a fresh DeviceFile and loads it
 * with MeasurementController.GetData.
 */
using System.Linq;
using TankTest.BAL;
using TankTest.Common;
using TankTest.Common.Enums;
using Xunit;

namespace MelviVik.Tests
{
    [Collection("TankTest")]
    public class SelectionRulesTests
    {
        [Theory]
        [InlineData("tanktest.db")]
        [InlineData(TankTestDataTests.File340)]
        public void LastMeasurementsAreSelectedOnePerChannel(string name)
        {
            TreeNodeList tree = MeasurementController.GetData(DeviceFile.Create(name), true);
            tree.SelectLastMeasurements();

            TreeNode tank = Assert.Single(tree.GetLevel1Parents());
            // In both files the picks are the hour-2 test of each sensor (6 and 7) and the two
            // references (10 and 11). The newer rows with Rms 1 are not picked.
            Assert.Equal(new float[] { 6, 7, 10, 11 }, tank.GetSelectedItems().Select(m => m.Rms).OrderBy(r => r));
            Assert.Equal(6, tank.GetSelectedMeasurement(MeasurementCategory.MTTTest, SensorChannel.Black).Rms);
            // VerifySelection also needs the tank itself selected; the refused case with no node
            // selected shows the other side.
            tank.Selected = true;
            Assert.True(tree.VerifySelection());
            // A node built in memory with no measurements gives null rather than throwing.
            Assert.Null(new TreeNode { Name = "Tank 2", Key = 1 }.GetSelectedMeasurement(MeasurementCategory.MTTTest, SensorChannel.Black)); // a new node
        }

        [Theory]
        [InlineData("tanktest.db", false)]              // no node selected
        [InlineData(TankTestDataTests.File340, true)]   // two black tests on the node
        public void SelectionBreakingTheRulesIsRefused(string name, bool secondBlackTest)
        {
            TreeNodeList tree = MeasurementController.GetData(DeviceFile.Create(name), true);
            tree.SelectLastMeasurements();
            TreeNode tank = tree.GetLevel1Parents().Single();
            if (secondBlackTest)
            {
                tank.Selected = true;
                // Selecting the older black test (Rms 4) next to the newer one puts two black
                // tests on the tank.
                tank.AllMeasurements.Single(m => m.Rms == 4).Selected = true;
            }

            Assert.False(tree.VerifySelection());
        }

        [Fact]
        public void MovedMeasurementIsSavedUnderItsNewNode()
        {
            string file = DeviceFile.Create("tanktest.db");
            TreeNodeList tree = MeasurementController.GetData(file, true);
            TreeNode testNode = tree.AllItems.Single(n => n.Id == DeviceFile.TestNode), refNode = tree.AllItems.Single(n => n.Id == DeviceFile.RefNode);
            var measurement = testNode.Measurements.First();

            // MoveMeasurement takes the row off the test node in the tree. Save then writes the
            // new node to the file, as the reload shows.
            tree.MoveMeasurement(measurement, refNode);
            MeasurementController.Save(file, measurement);

            Assert.DoesNotContain(measurement, testNode.Measurements);
            var reloaded = MeasurementController.GetData(file, true).AllItems.Single(n => n.Id == DeviceFile.RefNode);
            // Matched by both Id and type, since the reload gives new objects.
            Assert.Contains(reloaded.Measurements, m => m.Id == measurement.Id && m.GetType() == measurement.GetType());
        }
    }
}
