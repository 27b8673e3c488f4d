using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Enums;
using MelviVik.Business;
using MelviVik.GARRALIADevice;
using MelviVik.Properties;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// The Checker jobs against the serial stand-in (stubs/Checker), one at a time on its port and
    /// with no other test running. No instrument address answers, as on a PC with only the Checker
    /// plugged in: MainForm's device panel finds the Checker by itself and watches its port.
    /// </summary>
    [Collection("Checker")]
    public class CheckerTests : IDisposable
    {
        public CheckerTests()
        {
            StandIn.InstrumentAddresses("127.0.0.9");
        }

        public void Dispose()
        {
            StandIn.InstrumentAddresses(null);
        }

        [Theory]
        [InlineData("", true, false, false)]
        [InlineData("uid=", true, true, false)]
        [InlineData("app=0", true, false, true)]
        [InlineData("present=0", false, false, false)]
        public void IdentifySensorTellsNewOldAndBootloaderOnlyCheckers(string state, bool identified, bool oldDevice, bool noApp)
        {
            StandIn.Set(state);
            CheckerCommunication checker = StandIn.Open();
            string id = string.Empty;

            Assert.Equal(identified, checker.IdentifySensor(ref id));
            Assert.Equal(oldDevice, checker.OldDevice);
            Assert.Equal(noApp, checker.IsNoApp);
            checker.ClosePort();
        }

        [Fact]
        public void DetectionReadsIdVersionAndEquipmentNumber()
        {
            StandIn.Set("");
            CheckerCommunication checker = StandIn.Open();
            string id = string.Empty;

            Assert.True(checker.IdentifySensor(ref id));
            Assert.Equal("0123456789ABCDEF0123456789ABCDEF", id);
            Assert.Equal(3, checker.readMajorFirmwareVersion());
            Assert.Equal(2, checker.readMinorFirmwareVersion());
            Assert.Equal(500, checker.readFirmwareVersion());
            Assert.Equal(123456, checker.ReadEquipmentNumber(false));
            checker.ClosePort();
        }

        [Theory]
        [InlineData(false, 8)]
        [InlineData(true, 4)]
        public void EepromIdentityIsWrittenAndReadBackInEitherLayout(bool oldFirmware, int eqLength)
        {
            StandIn.Set("");
            CheckerCommunication checker = StandIn.Open();
            long eq = 0; int pcb = 0, batchNo = 0, batchYear = 0, batchMonth = 0, calibYear = 0, calibMonth = 0, calibDay = 0; byte type = 0;

            checker.WriteAllData(987654, 4242, 9, 24, 11, 2, 25, 3, 14, oldFirmware);
            checker.ReadAllData(ref eq, ref pcb, ref batchNo, ref batchYear, ref batchMonth, ref type, ref calibYear, ref calibMonth, ref calibDay, oldFirmware);

            Assert.Equal(new object[] { 987654L, 4242, 9, 24, 11, (byte)2, 25, 3, 14 }, new object[] { eq, pcb, batchNo, batchYear, batchMonth, type, calibYear, calibMonth, calibDay });
            // The equipment number at 0x01, 4 bytes in the old layout and 8 in the new.
            Assert.Equal(BitConverter.ToString(BitConverter.GetBytes(987654L), 0, eqLength).Replace("-", ""), StandIn.Get("eeprom").Substring(2, eqLength * 2));
            checker.ClosePort();
        }

        [Fact]
        public void MeasurementCommandsAnswerWhatTheCheckerHolds()
        {
            StandIn.Set("rms=2.5");
            CheckerCommunication checker = StandIn.Open();

            Assert.Equal(2.5f, checker.GetRMS());
            checker.setPeriod(12345);
            Assert.Equal(12345, checker.GetPeriod());
            checker.SetCompensation(18, 0.75f);
            checker.WriteCompensation();
            checker.SetCompensation(18, 0.5f);
            Assert.Equal(0.5f, checker.GetCompensation(18));
            checker.LoadCompensation();
            Assert.Equal(0.75f, checker.GetCompensation(18));
            checker.ClosePort();
        }

        /// <summary>
        /// The sensor flasher as MainForm starts it, on the port of the Checker its device panel
        /// watches: the bundled MelviVik_V3.1.450.bin ends in the sensor (an old one without a unique
        /// id, or a newer one with the advanced update), and the progress passes 50, where the form
        /// refreshes the plugin code and data.
        /// </summary>
        [Theory]
        [InlineData("build=350\nuid=\nbootloader=1", false)]
        [InlineData("build=420", true)]
        public void SensorFlasherFromMainFormFlashesTheBundledFirmware(string state, bool advance)
        {
            StandIn.Set(state);
            using (MainForm form = StandIn.NewMainForm())
            {
                form.FlashSensor(advance);

                StandIn.WaitFor(() => StandIn.Get("build") == "450" && StandIn.Log(form).Contains("Data updated."));
                Assert.Equal("3", StandIn.Get("major"));
                Assert.Contains("Plugin code updated.", StandIn.Log(form));
                Assert.DoesNotContain("Error", StandIn.Log(form));
                StandIn.Panel(form).p_Checker.p_checkerCommunication.ClosePort();
            }
        }

        [Theory]
        [InlineData("build=420", false, "The sensor is already up-to-date.")]
        [InlineData("build=420\nbootloader=1", true, "Error updating")]
        [InlineData("build=350\nuid=\neeprom=00000000000000000007", false, "The sensor needs to be calibrated before updating.")]
        [InlineData("present=0\nbuild=420", false, "The sensor could not be identified.")]
        public void SensorFlasherReportsWhyNothingWasFlashed(string state, bool advance, string message)
        {
            StandIn.Set(state);
            string build = StandIn.Get("build");
            using (MainForm form = StandIn.NewMainForm())
            {
                form.FlashSensor(advance);

                StandIn.WaitFor(() => StandIn.Log(form).Contains(message));
                Assert.Equal(build, StandIn.Get("build"));
                StandIn.Panel(form).p_Checker.p_checkerCommunication.ClosePort();
            }
        }

        [Theory]
        [InlineData("", true, "3.2.500", 123456L, DeviceType.GARRALIA2xxPH)]
        [InlineData("present=0", false, null, null, null)]
        public void DevicePanelFindsTheCheckerOnItsPortAndReadsItsVersionEquipmentNumberAndType(string state, bool found, string firmware, long? equipment, DeviceType? type)
        {
            StandIn.Set(state);
            using (MainForm form = StandIn.NewMainForm())
            {
                GARRALIAChecker.UpdateChecker checker = StandIn.Panel(form).p_Checker;

                Assert.Equal((found, firmware, equipment, type), (checker.IsCheckerConnected(), checker.p_firmware, checker.p_deviceInfo?.p_DeviceNr, checker.p_deviceInfo?.p_DeviceType));
                Assert.Equal(found ? DeviceFamilyType.Checker : DeviceFamilyType.Unknown, StandIn.Panel(form).CurrentConnectedDeviceFamily);
            }
        }

        /// <summary>
        /// An old firmware (build 350, identity in the old EEPROM layout) gets the web service's image
        /// over FTP, and its identity is written back in the new layout.
        /// </summary>
        [Fact]
        public void UpdateButtonFlashesTheWebServiceImageAndRewritesTheIdentityInTheNewLayout()
        {
            // Old layout: equipment number 654321 at 0x01 (4 bytes), PCB number 4242 at 0x05,
            // device type GARRALIA2xxPH at 0x10.
            StandIn.Set("build=350\neeprom=00F1FB0900921000000000000000000001");
            StandIn.ServeImage("3.2.530");

            Assert.True(StandIn.PressUpdate());
            Assert.Equal("3.2.530", StandIn.Get("major") + "." + StandIn.Get("minor") + "." + StandIn.Get("build"));
            // New layout: the equipment number at 0x01 (8 bytes), the PCB number at 0x10.
            string eeprom = StandIn.Get("eeprom");
            Assert.Equal(("F1FB090000000000", "92100000"), (eeprom.Substring(2, 16), eeprom.Substring(32, 8)));
        }

        /// <summary>
        /// The web service's image is flashed only when it is newer, its version compared part by
        /// part: 4.0.700 over 3.10.600, and not 3.10.600 over 4.0.700.
        /// </summary>
        [Theory]
        [InlineData("major=3\nminor=10\nbuild=600", "4.0.700")]
        [InlineData("major=4\nminor=0\nbuild=700", "3.10.600")]
        public void UpdateButtonFlashesOnlyANewerImage(string state, string image)
        {
            StandIn.Set(state);
            StandIn.ServeImage(image);

            Assert.True(StandIn.PressUpdate());
            Assert.Equal("4.0.700", StandIn.Get("major") + "." + StandIn.Get("minor") + "." + StandIn.Get("build"));
        }

        /// <summary>
        /// A Checker with only its bootloader gets the bundled image, whatever the web service says.
        /// </summary>
        [Fact]
        public void UpdateButtonFlashesTheBundledImageIntoACheckerWithoutApplication()
        {
            StandIn.Set("app=0");

            Assert.True(StandIn.PressUpdate());
            Assert.Equal(("1", "520"), (StandIn.Get("app"), StandIn.Get("build")));
        }

        /// <summary>
        /// A flash the bootloader refuses and an image the FTP server lacks: the update fails.
        /// </summary>
        [Theory]
        [InlineData("bootloader=1", true)]
        [InlineData("", false)]
        public void UpdateButtonReportsAFailedUpdateAndLeavesTheFirmware(string state, bool onFtp)
        {
            StandIn.Set(state);
            StandIn.ServeImage(onFtp ? "3.2.530" : "3.2.540", onFtp);

            Assert.False(StandIn.PressUpdate());
            Assert.Equal("500", StandIn.Get("build"));
        }

        /// <summary>A proxy settings file that cannot be read stops the image download: the update fails.</summary>
        [Fact]
        public void UpdateButtonReportsAFailedUpdateWhenTheDownloadThrows()
        {
            StandIn.Set("");
            StandIn.ServeImage("3.2.530");
            Directory.CreateDirectory(BusinessLogic.p_DynamicUpdateFolder);
            File.WriteAllText(BusinessLogic.p_ProxySettingFileName, "<ProxySetting>");
            XmlSettingsTests.ForgetCachedSettings();
            try
            {
                Assert.False(StandIn.PressUpdate());
                Assert.Equal("500", StandIn.Get("build"));
            }
            finally
            {
                File.Delete(BusinessLogic.p_ProxySettingFileName);
            }
        }
    }

    [CollectionDefinition("Checker", DisableParallelization = true)]
    public class CheckerCollection
    {
    }

    /// <summary>
    /// The Checker stand-in: its port, and its state file (key=value lines; keys not written take
    /// the stand-in's defaults).
    /// </summary>
    static class StandIn
    {
        public const string Port = "/dev/ttyUSB-checker";
        const string State = "/tmp/melvivik-checker/state";

        static GARRALIAChecker.UpdateChecker s_checker;
        static readonly string[] s_addressKeys = { "DeviceAddress_GARRALIA2xx", "DeviceAddress_GARRALIA340", "DeviceAddress_RAPsodyBox" };
        static string[] s_addresses;

        public static void Set(string state)
        {
            // The poll thread of the last test's Checker closes its port once that form is gone.
            if (s_checker != null)
                WaitFor(() => s_checker.p_checkerCommunication.p_PortState != CheckerCommunication.PortState.Opened);
            File.WriteAllText(State + ".new", state + "\n");
            File.Replace(State + ".new", State, null);
        }

        public static string Get(string key)
        {
            return File.ReadAllLines(State).First(l => l.StartsWith(key + "=")).Substring(key.Length + 1);
        }

        public static CheckerCommunication Open()
        {
            CheckerCommunication checker = new CheckerCommunication();
            Assert.Equal(0, checker.OpenPort(Port, 9600));
            checker.Enable_Debug();
            checker.Disable_EXT_EEPROM();
            return checker;
        }

        /// <summary>
        /// Points the instruments' address settings at an address where nothing listens, or back at
        /// the stand-ins (null). The program reads them on every call from Mono's configuration
        /// system, which holds them here.
        /// </summary>
        public static void InstrumentAddresses(string address)
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            KeyValueConfigurationCollection settings = ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings;
            s_addresses = s_addresses ?? s_addressKeys.Select(k => settings[k].Value).ToArray();
            for (int i = 0; i < s_addressKeys.Length; i++)
                settings[s_addressKeys[i]].Value = address ?? s_addresses[i];
        }

        /// <summary>
        /// A new MainForm, whose device panel looks for the Checker on its saved port and watches it.
        /// </summary>
        public static MainForm NewMainForm()
        {
            Settings.Default.Input_CheckerCOMPort_DefaultValue = Port;
            MainForm form = OnlineModeTests.ShowMainForm();
            s_checker = Panel(form).p_Checker;
            return form;
        }

        public static GARRALIADeviceUserControl Panel(MainForm form)
        {
            return form.Controls.OfType<GARRALIADeviceUserControl>().Single();
        }

        /// <summary>
        /// In a new MainForm, whose device panel has found the Checker, presses Update and returns
        /// whether the update succeeded; it shows no message box, and the panel still has the
        /// Checker. The catalogue "checker" is emptied after.
        /// </summary>
        public static bool PressUpdate()
        {
            try
            {
                using (MainForm form = NewMainForm())
                using (DialogDriver driver = new DialogDriver(null))
                {
                    GARRALIADeviceUserControl panel = Panel(form);
                    Assert.Equal(DeviceFamilyType.Checker, panel.CurrentConnectedDeviceFamily);
                    panel.Online.IgnoreInvalidLicense = true;
                    ((Button)panel.Online.Controls["btn_UpdateDevice"]).PerformClick();
                    while (panel.Online.ListThreadsForm.Any(t => t.IsAlive))
                        Application.DoEvents();
                    Assert.Empty(driver.Messages);
                    Assert.Equal(DeviceFamilyType.Checker, panel.CurrentConnectedDeviceFamily);
                    return panel.Online.p_updateSuccess;
                }
            }
            finally
            {
                UpdateStandIn.SetCatalogue("checker");
            }
        }

        /// <summary>
        /// The web service lists the Checker image x.y.z (for the device type GARRALIA2xxPH, which
        /// the stand-in's EEPROM holds), served over FTP or not (PressUpdate empties the catalogue
        /// "checker").
        /// </summary>
        public static void ServeImage(string version, bool onFtp = true)
        {
            string file = Path.Combine(UpdateStandIn.Folder, "ftp", "checker", "checker-" + version + ".bin");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (onFtp)
                File.WriteAllText(file, "FIRMWARE " + version + "\n");
            else
                File.Delete(file);
            UpdateStandIn.SetCatalogue("checker", "Firmware GARRALIA2xxPH " + version.Replace(".", "") + " checker checker-" + version + ".bin");
        }

        public static string Log(MainForm form)
        {
            return form.Controls.OfType<RichTextBox>().Single().Text;
        }

        /// <summary>
        /// Keeps the form's messages going while the flasher works on its thread.
        /// </summary>
        public static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
