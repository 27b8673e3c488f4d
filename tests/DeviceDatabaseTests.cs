/*
 * Checks that a device database, created over a leftover file that is not a database, keeps PC and
 * device information written through the controllers. TestFiles.NewDbFile gives each case its own
 * new temporary folder, so the two file names never share a database.
 */
using System;
using System.IO;
using TankTest.BAL;
using TankTest.Common;
using TankTest.DAL;
using Xunit;

namespace MelviVik.Tests
{
    [Collection("TankTest")]
    public class DeviceDatabaseTests
    {
        [Theory]
        [InlineData("tanktest.db")]
        [InlineData("garralia280_tanktest.db")]
        public void CleanDatabaseStoresPcAndDeviceInformation(string name)
        {
            string file = TestFiles.NewDbFile(name);
            // The junk content makes CleanSessionFactory start from a file that exists but cannot
            // be opened as a database.
            File.WriteAllText(file, "a stale file that is no database");
            TankTestDomain.CleanSessionFactory(file).Dispose();
            PCInformation pc = new PCInformation { SoftwareID = 7, SerialNumber = 4710, DevDate = new DateTime(2020, 1, 2) };
            PCInformationController.Add(file, pc);
            pc.SerialNumber = 4711; // edited and saved again
            PCInformationController.Add(file, pc);
            DeviceInformationController.Add(file, new DeviceInformation { EquipmentNr = 99 });

            // After the second Add of the same object, GetData must return the later serial number
            // 4711, not 4710.
            Assert.Equal(4711, PCInformationController.GetData(file).SerialNumber);
            Assert.Equal(99, DeviceInformationController.GetData(file).EquipmentNr);
        }
    }

    static class TestFiles
    {
        public static string NewDbFile(string name)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a new folder
            // and the returned file does not exist yet.
            string dir = Path.Combine(Path.GetTempPath(), "tt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }
    }
}
