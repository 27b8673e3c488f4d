/*
 * Exercises GARRALIARapsodyCommunicationSSH against the box: identity read from the serial file or
 * the EEPROM, EEPROM fields written and read back, media files copied both ways, slow shell
 * output, and a select-button press. Each test opens its own connection and calls
 * DisconnectionSSH. The tests that rename the serial file, reprogram the EEPROM or create folders
 * undo that in a finally block.
 */
using System;
using System.IO;
using System.Threading;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Enums;
using MelviVik.RAPSODY;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running alongside any other collection,
    /// which the timeouts in the class summary need.
    /// </summary>
    [CollectionDefinition("RAPsodyBox", DisableParallelization = true)]
    public class RapsodyBoxCollection { }

    /// <summary>
    /// The RAPsodyBox jobs against the box stand-in (stubs/RAPsodyBox, 127.0.0.4): serial file
    /// 123456789 / 000004711 / 0X1A2B3C4D, EEPROM with the same numbers, issue 1, batch 12/5/24,
    /// update package 1.0.0. Tests that change the box put it back. They run alone: the class
    /// connects with the program's 1.5 s timeout and reads the shell after 200 ms.
    /// </summary>
    [Collection("RAPsodyBox")]
    public class RapsodyBoxTests
    {
        /// <summary>
        /// Written with File.WriteAllText on the machine running the tests, so the box's files are
        /// reachable at this local path; writing this file is the press the last test waits for.
        /// </summary>
        private const string SWITCH_FILE = "/run/rapsodybox/box/switch";

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void IdentityIsReadFromTheSerialFileOrTheEeprom(bool readFromSerialFile)
        {
            GARRALIARapsodyCommunicationSSH box = new GARRALIARapsodyCommunicationSSH(false, false);

            // Both sources must give the summary's numbers: 000004711 is parsed to 4711 and
            // 0X1A2B3C4D is stored as 1A2B3C4D.
            GARRALIADeviceInfo info = box.GetGARRALIADeviceInfo(readFromSerialFile);

            Assert.True(box.p_IsConnected);
            Assert.Equal(123456789, info.p_EquipmentNr);
            Assert.Equal(4711, info.p_PcbNr);
            Assert.Equal("1A2B3C4D", info.p_PcbSerialId);
            Assert.Equal(1, info.p_PcbIssue);
            Assert.Equal(new[] { 12, 5, 24 }, new[] { info.p_BatchNr, info.p_BatchMonth, info.p_BatchYear });
            Assert.Equal(DeviceType.RAPsody, info.p_DeviceType);
            // Update package 1.0.0 is reported as the number 100.
            Assert.Equal(100, info.p_UpdatePackageVersionNo);
            box.DisconnectionSSH();
        }

        [Fact]
        public void WithoutSerialFileThePcbNumberComesFromTheEepromAndNoSerialIdIsStored()
        {
            GARRALIARapsodyCommunicationSSH box = new GARRALIARapsodyCommunicationSSH(false, false);
            // Renamed rather than deleted, so the finally block can put it back.
            box.RunCommandSimple("mv /home/pi/GARRALIA/serial /home/pi/GARRALIA/serial.bak");
            try
            {
                // Asked for the serial file and finding none, the read gives equipment number 0
                // and an empty serial id. The PCB number 4711 still comes from the EEPROM.
                GARRALIADeviceInfo info = box.GetGARRALIADeviceInfo(true);

                Assert.Equal(0, info.p_EquipmentNr);
                Assert.Equal(4711, info.p_PcbNr);
                Assert.Equal(string.Empty, info.p_PcbSerialId);
            }
            finally
            {
                box.RunCommandSimple("mv /home/pi/GARRALIA/serial.bak /home/pi/GARRALIA/serial");
                box.DisconnectionSSH();
            }
        }

        [Fact]
        public void ProgrammedEepromReadsBack()
        {
            GARRALIARapsodyCommunicationSSH box = new GARRALIARapsodyCommunicationSSH(false, false);
            try
            {
                // SetIssue takes no value and moves the issue from 1 to 2, as the read-back shows.
                box.SetIssue();
                box.SetEqNbr(987654);
                box.SetPcbNbr(300);
                box.SetBatch("3", "11", "25");
                box.SetDeviceType(DeviceType.RAPsody);

                // ReadData fills p_deviceInfo, which is read afterwards.
                box.ReadData();
                GARRALIADeviceInfo info = box.p_deviceInfo;

                Assert.Equal(2, info.p_PcbIssue);
                Assert.Equal(987654, info.p_EquipmentNr);
                Assert.Equal(300, info.p_PcbNr);
                Assert.Equal(new[] { 3, 11, 25 }, new[] { info.p_BatchNr, info.p_BatchMonth, info.p_BatchYear });
                // One byte at 0x30 reads back as the hex string 0x04 after SetDeviceType(RAPsody).
                Assert.Equal("0x04", box.ReadMemory("0x30", 1)[0]);
            }
            finally
            {
                // The finally block writes the summary's values back, so later tests read issue 1
                // and the original numbers.
                box.WriteMemory("0x20 ", "1");
                box.SetEqNbr(123456789);
                box.SetPcbNbr(4711);
                box.SetBatch("12", "5", "24");
                box.DisconnectionSSH();
            }
        }

        [Fact]
        public void MediaFilesGoToTheBoxAndComeBack()
        {
            string local = Path.Combine(Path.GetTempPath(), "rapsody" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(local, "beep.wav"), "RIFF wav");
            File.WriteAllText(Path.Combine(local, "beep.jpg"), "jpg bytes");
            File.WriteAllText(Path.Combine(local, "beep.png"), "png bytes");
            string resources = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
            GARRALIARapsodyCommunicationSSH box = new GARRALIARapsodyCommunicationSSH(false, false);
            try
            {
                box.CreateDirectoryInRAPsodyBox("/home/pi/wav");

                // The four-argument form also keeps a copy under local\pub\sounds, and the
                // two-argument form under Resources\wav in the program folder. A target without a
                // trailing slash works too.
                Assert.True(box.CopyFileWindowsToLinux("/home/pi/wav/", Path.Combine(local, "beep.wav"), local + "\\pub", "sounds"));
                Assert.True(box.CopyFileWindowsToLinux("/home/pi/wav/", Path.Combine(local, "beep.jpg")));
                Assert.True(box.CopyFileWindowsToLinux("/home/pi/wav", Path.Combine(local, "beep.png"), local + "\\pub", "sounds"));
                box.GetImageInRapsodyBox("/home/pi/wav/beep.wav");

                Assert.Equal("RIFF wav", box.RunCommandSimple("cat /home/pi/wav/beep.wav"));
                Assert.Equal("RIFF wav", File.ReadAllText(Path.Combine(local, "pub", "sounds", "beep.wav")));
                Assert.Equal("png bytes", File.ReadAllText(Path.Combine(local, "pub", "sounds", "beep.png")));
                Assert.Equal("jpg bytes", File.ReadAllText(Path.Combine(resources, "wav", "beep.jpg")));
            }
            finally
            {
                // Removes the folder on the box and both local folders, including the
                // Resources\wav one created by the two-argument copy.
                box.RunCommandSimple("rm -r /home/pi/wav");
                box.DisconnectionSSH();
                Directory.Delete(local, true);
                Directory.Delete(Path.Combine(resources, "wav"), true);
            }
        }

        [Fact]
        public void ShellCommandAnsweringLateIsReadWhole()
        {
            GARRALIARapsodyCommunicationSSH box = new GARRALIARapsodyCommunicationSSH(false, false);
            try
            {
                // The echo arrives after a 0.5 s sleep, past the 200 ms read delay in the class
                // summary, yet RunCommand returns the whole answer.
                Assert.Equal("late", box.RunCommand("sleep 0.5; echo late").Trim());
            }
            finally
            {
                box.DisconnectionSSH();
            }
        }

        [Fact]
        public void SelectButtonPressIsReportedFromTheBoxConsole()
        {
            ManualResetEventSlim clicked = new ManualResetEventSlim();
            // Only this test passes true as the second argument, and it sets
            // delegateClickSelectButton before the press is made.
            GARRALIARapsodyCommunicationSSH box = new GARRALIARapsodyCommunicationSSH(false, true);
            box.delegateClickSelectButton = () => clicked.Set();

            // Writing the switch file is the press; Wait gives the callback up to 5000 ms to
            // arrive.
            File.WriteAllText(SWITCH_FILE, string.Empty);

            Assert.True(clicked.Wait(5000));
            box.DisconnectionSSH();
        }
    }
}
