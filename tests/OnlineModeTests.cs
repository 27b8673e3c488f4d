/*
 * Drives OnlineMode in MainForm's device panel end to end. Each test prepares the update catalogue
 * and the instrument through shell commands, presses the Update button through PressUpdate, then
 * checks installed files, status strings, message boxes and the success flags. The constructor
 * shows a fresh MainForm, takes the panel's OnlineMode, turns force update off and records every
 * reported status. Dispose closes the form and calls SetCatalogue with no entries, so the next
 * test starts with an empty catalogue. Further tests call the webservice checks, TestFlash,
 * GetDeviceInfo and the key upload menu directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Classes;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using MelviVik.Business;
using MelviVik.GARRALIADevice;
using MelviVik.RAPSODY;
using MelviVik.TALLALIN;
using WebserviceInterface;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// OnlineMode in the device panel of MainForm, against the stand-in instruments and the update
    /// server stand-ins. MainForm is created behind the licence gate, as Program does after a valid
    /// licence; the update's own licence check is then taken as passed (IgnoreInvalidLicense), except
    /// in the test of that check.
    /// </summary>
    [Collection("Instrument")]
    public class OnlineModeTests : IDisposable
    {
        /// <summary>
        /// Folder that AddImage and AddFile put files into; every catalogue line names the same
        /// folder as its fourth field.
        /// </summary>
        const string Catalogue = "online-mode";
        readonly MainForm m_form;
        readonly GARRALIADeviceUserControl m_panel;
        readonly OnlineMode m_online;
        /// <summary>
        /// Read only after PressUpdate has waited for the update threads to end.
        /// </summary>
        readonly List<string> m_status = new List<string>();

        public OnlineModeTests()
        {
            m_form = ShowMainForm();
            m_panel = StandIn.Panel(m_form);
            m_online = m_panel.Online;
            m_online.IgnoreInvalidLicense = true;
            // The options file other tests leave behind is read here once; the force-update box decides.
            m_online.ChangeForceUpdate(false);
            // Each status is stored as a string; a status that is not a string becomes null
            // through the as cast.
            m_online.p_DelegateUpdateStatus += s => m_status.Add(s as string);
        }

        /// <summary>
        /// MainForm shown with the focus off its log box: Mono draws a text box's caret from whichever
        /// thread paints, here the update thread's dialogs too, and two threads drawing it at once
        /// crash the run.
        /// </summary>
        internal static MainForm ShowMainForm()
        {
            MainForm form = new MainForm("license.xml", SoftwareCode.DynamicUpdater, WS_Enums.WSOrbtainTokenAndOrIdType.DynamicUpdate);
            form.Show();
            form.ActiveControl = StandIn.Panel(form).Online.Controls["btn_UpdateDevice"];
            return form;
        }

        public void Dispose()
        {
            m_form.Dispose();
            // The catalogue is emptied after the form is gone, so entries a test listed are not
            // offered to the next test.
            UpdateStandIn.SetCatalogue(Catalogue);
        }

        /// <summary>
        /// Runs a shell command on the instrument of the given family and returns its output, which
        /// the Installed, md5sum and cat checks compare against.
        /// </summary>
        static string Sh(DeviceFamilyType family, string command) => Instrument.Sh(family, command);

        /// <summary>
        /// Find with searchAllChildren true locates the label wherever it is nested under the
        /// panel. Single throws if the name is missing or repeated.
        /// </summary>
        string Status => m_panel.Controls.Find("lbl_UpdateStatus", true).Single().Text;

        /// <summary>
        /// Presses the Update button of the device panel and returns the message boxes shown, once
        /// the update threads have ended (a RAPsodyBox update, on a thread of its own, gives the
        /// force-update box back last).
        /// </summary>
        List<string> PressUpdate(bool force = false, bool ownThread = false)
        {
            // The checkbox is set before the click, so the update started by the click sees the
            // chosen value.
            CheckBox forceUpdate = (CheckBox)m_panel.Controls["chk_ForceUpdate"];
            forceUpdate.Checked = force;
            // The driver exists before the click so it can close and record each box the update
            // opens; the key-upload test passes a file path here, and no file is needed now. The
            // wait loop below pumps DoEvents so boxes and UI work from the update threads are
            // processed while they run.
            using (DialogDriver driver = new DialogDriver(null))
            {
                ((Button)m_online.Controls["btn_UpdateDevice"]).PerformClick();
                // The update thread may still show its last box after the button is released.
                while (m_online.ListThreadsForm.Any(t => t.IsAlive))
                    Application.DoEvents();
                // For a RAPsodyBox update, the threads in ListThreadsForm finish before the box's
                // own thread. The force-update box being enabled again marks that thread's end.
                if (ownThread)
                    StandIn.WaitFor(() => forceUpdate.Enabled);
                return driver.Messages;
            }
        }

        const DeviceFamilyType Tal = DeviceFamilyType.GARRALIA2xx;
        const DeviceFamilyType G340 = DeviceFamilyType.GARRALIA340;

        /// <summary>
        /// base64 -w0 prints the file on one line, and 2&gt;/dev/null hides the error for a missing
        /// file. A missing file therefore decodes to an empty array, which the Assert.Empty checks
        /// rely on.
        /// </summary>
        static byte[] Installed(DeviceFamilyType family, string file) => Convert.FromBase64String(Sh(family, "base64 -w0 " + file + " 2>/dev/null"));

        [Fact]
        public void Update_installs_a_newer_firmware_and_kernel_and_reboots_the_2xx()
        {
            // AddImage returns the bytes it wrote, so the installed files can be compared byte for
            // byte.
            byte[] firmware = UpdateStandIn.AddImage(Catalogue, "garralia270app-2715.bin", 3000);
            byte[] kernel = UpdateStandIn.AddImage(Catalogue, "uImage-41499", 5000);
            // Version 2715 is above the 2714 that the 2xx reports in the GetDeviceInfo test, so
            // the firmware is installed. The next test lists 2714 and gets nothing installed.
            UpdateStandIn.SetCatalogue(Catalogue,
                "Firmware 0 2715 online-mode garralia270app-2715.bin /home/ garralia270app.img garralia270app.tmp",
                "Kernel 0 41499 online-mode uImage-41499 /home/ uImage uImage.tmp");
            // Removing the targets and the power log first means later reads show only what this
            // update wrote, including the reboot entry.
            Sh(Tal, "rm -f /home/garralia270app.img /home/uImage /var/log/garralia-power.log");

            List<string> messages = PressUpdate();

            // A GARRALIA2xx instrument is reported by the panel as the TALLALIN family.
            Assert.Equal(DeviceFamilyType.TALLALIN, m_panel.CurrentConnectedDeviceFamily);
            Assert.Equal(firmware, Installed(Tal, "/home/garralia270app.img"));
            Assert.Equal(kernel, Installed(Tal, "/home/uImage"));
            Assert.Contains("reboot", Sh(Tal, "cat /var/log/garralia-power.log"));
            Assert.Contains(messages, m => m.Contains("The device is restarting now."));
            Assert.Contains("The device is restarting now.", Status);
            Assert.True(m_online.p_updateSuccess);
        }

        [Fact]
        public void Update_of_an_up_to_date_2xx_installs_nothing()
        {
            UpdateStandIn.AddImage(Catalogue, "garralia270app-2714.bin", 3000);
            // The catalogue version 2714 equals the installed firmware. So no box opens, 'The
            // device is up to date.' is reported, and the removed target stays absent.
            UpdateStandIn.SetCatalogue(Catalogue, "Firmware 0 2714 online-mode garralia270app-2714.bin /home/ garralia270app.img garralia270app.tmp");
            Sh(Tal, "rm -f /home/garralia270app.img");

            List<string> messages = PressUpdate();

            Assert.Empty(messages);
            Assert.Contains("The device is up to date.", m_status);
            Assert.Empty(Installed(Tal, "/home/garralia270app.img"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Database_image_asks_first_and_warns_when_the_device_holds_measurements(bool measurements)
        {
            UpdateStandIn.AddImage(Catalogue, "static-13.db", 4096);
            UpdateStandIn.SetCatalogue(Catalogue, "Database 0 13 online-mode static-13.db /home/ static.db static.tmp");
            // Measurements is emptied and, in the true case, given one row. Only that row adds the
            // measurements warning to the question checked below.
            Sh(Tal, "python3 -c \"import sqlite3; c = sqlite3.connect('/home/static.db'); c.execute('DELETE FROM Measurements')"
                + (measurements ? "; c.execute('INSERT INTO Measurements (Taken, Value) VALUES (1, 2.5)')" : "") + "; c.commit()\"");
            // The checksum taken before pressing Update proves afterwards that the skipped update
            // left the database as it was.
            string before = Sh(Tal, "md5sum /home/static.db");

            // The box is closed without Yes, so the update is skipped.
            List<string> messages = PressUpdate(force: true);
            string box = messages.First();

            Assert.StartsWith("The update contains a new database for the device.", box);
            Assert.Equal(measurements, box.Contains("the database on the device holds measurements"));
            // After the question, the only message is the skip notice; Trim drops the whitespace
            // around it.
            Assert.Equal(new[] { "Device update skipped." }, messages.Skip(1).Select(m => m.Trim()));
            Assert.Equal(before, Sh(Tal, "md5sum /home/static.db"));
            // Measurements is emptied again, so the database is left without rows for later tests.
            Sh(Tal, "python3 -c \"import sqlite3; c = sqlite3.connect('/home/static.db'); c.execute('DELETE FROM Measurements'); c.commit()\"");
        }

        /// <summary>
        /// The device's database is version 12, as the expected messages show. A window of 10 to 12
        /// includes it at its upper bound and forces the update, while 13 to 20 does not.
        /// </summary>
        [Theory]
        [InlineData(10, 12, "Old SD/DD database detected (version 12). Forcing device update.")]
        [InlineData(13, 20, "SD/DD database verified (version 12). No forced device update needed.")]
        public void Database_version_window_decides_whether_the_update_is_forced(int min, int max, string message)
        {
            // With an empty catalogue, only the database version check has anything to report.
            UpdateStandIn.SetCatalogue(Catalogue);
            m_online.ForceUpdateDbIfVersionBetween = new Range { min = min, max = max };

            PressUpdate();

            Assert.Contains(message, m_status);
        }

        [Fact]
        public void Update_of_an_unreachable_custom_address_shows_the_error()
        {
            UpdateStandIn.SetCatalogue(Catalogue, "Firmware 0 2715 online-mode garralia270app-2715.bin /home/ garralia270app.img garralia270app.tmp");
            ((RadioButton)m_panel.Controls["rb_Custom"]).Checked = true;
            m_panel.Controls["txt_IpAddress"].Text = "127.0.0.9";

            List<string> messages = PressUpdate();

            // The transfer window reports the failed connection first.
            Assert.StartsWith("The device could not be updated. Could not connect to the device.", messages.Last());
            Assert.False(m_online.p_updateSuccess);
        }

        [Fact]
        public void Update_of_a_malformed_custom_address_gives_the_panel_back()
        {
            ((RadioButton)m_panel.Controls["rb_Custom"]).Checked = true;
            // With three octets the address is rejected. The only box is the address error,
            // p_waitUpdateDevice is cleared, and the Update button, address box and force-update
            // box are enabled again.
            m_panel.Controls["txt_IpAddress"].Text = "127.0.0";

            List<string> messages = PressUpdate();

            Assert.Equal("No correct IP address: 127.0.0", Assert.Single(messages));
            Assert.False(m_online.p_waitUpdateDevice);
            Assert.True(m_online.Controls["btn_UpdateDevice"].Enabled && m_panel.Controls["txt_IpAddress"].Enabled && m_panel.Controls["chk_ForceUpdate"].Enabled);
        }

        [Fact]
        public void Update_stops_when_an_image_cannot_be_downloaded()
        {
            // The named file was never added to the catalogue folder. The download fails and the
            // update stops before anything is written to the device.
            UpdateStandIn.SetCatalogue(Catalogue, "Firmware 0 2715 online-mode no-such-image.bin /home/ garralia270app.img garralia270app.tmp");
            Sh(Tal, "rm -f /home/garralia270app.img");

            List<string> messages = PressUpdate();

            Assert.Equal("The device could not be updated. Could not download the Firmware no-such-image.bin from the FTP server, aborting update process.", Assert.Single(messages));
            Assert.Empty(Installed(Tal, "/home/garralia270app.img"));
            Assert.False(m_online.p_updateSuccess);
        }

        [Fact]
        public void Update_without_a_valid_licence_leaves_the_device_alone()
        {
            // Turned off only here, so the licence check itself decides; the status asserted below
            // shows it finds no valid licence.
            m_online.IgnoreInvalidLicense = false;
            UpdateStandIn.AddImage(Catalogue, "garralia270app-2715.bin", 3000);
            UpdateStandIn.SetCatalogue(Catalogue, "Firmware 0 2715 online-mode garralia270app-2715.bin /home/ garralia270app.img garralia270app.tmp");
            Sh(Tal, "rm -f /home/garralia270app.img");

            PressUpdate();

            Assert.Contains("No valid DynamicUpdate software license! Device will not be updated.", m_status);
            Assert.Empty(Installed(Tal, "/home/garralia270app.img"));
        }

        [Theory]
        [InlineData(true, "3.4.3")]
        [InlineData(false, "3.4.2")]
        public void Update_of_the_340_runs_the_update_package(bool success, string version)
        {
            // In the true case the package writes 3.4.3 into the version log. In the false case it
            // exits with status 1 and leaves the log at 3.4.2.
            string package = UpdateStandIn.AddFile(Catalogue, "garralia340-343.run", success ? "#!/bin/sh\necho 'GARRALIA340UpdatePackage#3.4.3' > /var/garralia280info/Log/updatePackageVersion.log\n" : "#!/bin/sh\nexit 1\n");
            UpdateStandIn.SetCatalogue(Catalogue, "UpdateTool deviceGT340 343 online-mode garralia340-343.run /home/ garralia340-343.run");
            m_panel.SetCurrentDeviceSelected(G340);

            PressUpdate();

            // The package text ends with a newline that the shell output does not carry, hence the
            // appended \n.
            Assert.Equal(File.ReadAllText(package), Sh(G340, "cat /home/garralia340-343.run") + "\n");
            Assert.Equal(version, Sh(G340, "cut -d# -f2 /var/garralia280info/Log/updatePackageVersion.log"));
            Assert.Equal(success, m_online.p_updateSuccess);
            // The logged version is put back to 3.4.2 for later tests.
            Sh(G340, "echo 'GARRALIA340UpdatePackage#3.4.2' > /var/garralia280info/Log/updatePackageVersion.log");
        }

        /// <summary>The RAPsodyBox stand-in starts at update package 1.0.0, PCB serial id 1A2B3C4D.</summary>
        static string Box(string command)
        {
            // Opens its own connection for each call and closes it after the single command.
            GARRALIARapsodyCommunicationSSH box = new GARRALIARapsodyCommunicationSSH(false, false);
            // A null command asks for the version. The box reports 100 while its package log reads
            // 1.0.0, and 101 once 1.0.1 is appended.
            string answer = command == null ? box.GetVersion() : box.RunCommandSimple(command);
            box.DisconnectionSSH();
            return answer;
        }

        static void ResetBox()
        {
            // Rewrites the package log to 1.0.0 and deletes copied .self files, so each RAPsodyBox
            // test starts at version 100.
            Box("echo 'RAPsodyBoxUpdatePackage installed #1.0.0' > /home/pi/GARRALIA/RAPsodyBoxUpdatePackage.log; rm -f /home/pi/*.self");
        }

        [Theory]
        [InlineData(101, "RAPsodyBox update completed.")]
        [InlineData(100, "Firmware of RAPsodyBox is up to date.")]
        public void Update_of_the_RAPsodyBox_runs_a_newer_package_from_the_catalogue(int version, string status)
        {
            UpdateStandIn.AddFile(Catalogue, "RAPsodyBoxUpdatePackage-101.self", "#!/bin/sh\necho 'RAPsodyBoxUpdatePackage #1.0.1' >> /home/pi/GARRALIA/RAPsodyBoxUpdatePackage.log\n");
            // The 'pcb 1A2B3C4D' line registers the box's PCB serial id. The listed version is
            // compared with the box's 100, so 101 copies and runs the package, while 100 reports
            // the box as up to date.
            UpdateStandIn.SetCatalogue(Catalogue, "pcb 1A2B3C4D", "UpdateTool RAPsody " + version + " online-mode RAPsodyBoxUpdatePackage-101.self");
            m_panel.SetCurrentDeviceSelected(DeviceFamilyType.RAPsodyBox);
            // The finally block resets the box even when an assertion fails.
            try
            {
                PressUpdate(ownThread: true);

                Assert.Contains(status, m_status);
                Assert.Equal(version.ToString(), Box(null));
                Assert.Equal(version == 101, Box("ls /home/pi").Contains("RAPsodyBoxUpdatePackage-101.self"));
            }
            finally
            {
                ResetBox();
            }
        }

        [Fact]
        public void Update_of_the_RAPsodyBox_fails_when_the_package_cannot_be_downloaded()
        {
            // The package file is never added, so its download fails, the update is not counted as
            // a success and the box stays at 100.
            UpdateStandIn.SetCatalogue(Catalogue, "pcb 1A2B3C4D", "UpdateTool RAPsody 101 online-mode no-such-package.self");
            m_panel.SetCurrentDeviceSelected(DeviceFamilyType.RAPsodyBox);
            try
            {
                PressUpdate(ownThread: true);

                Assert.False(m_online.p_updateSuccess);
                Assert.Equal("100", Box(null));
            }
            finally
            {
                ResetBox();
            }
        }

        /// <summary>A PCB the update server does not know is forced to the package built into the program.</summary>
        [Fact]
        public void Forced_update_of_an_unregistered_RAPsodyBox_installs_the_built_in_package()
        {
            m_panel.SetCurrentDeviceSelected(DeviceFamilyType.RAPsodyBox);
            try
            {
                // With no 'pcb' line the box is unknown to the catalogue. Forcing then installs
                // the package built into the program, bringing the version to 101.
                PressUpdate(force: true, ownThread: true);

                Assert.Contains("Your device is not registered on the Extranet.", m_status);
                Assert.Contains("RAPsodyBox update completed.", m_status);
                Assert.Equal("101", Box(null));
            }
            finally
            {
                ResetBox();
            }
        }

        [Fact]
        public void Offline_update_installs_the_given_images_and_starts_the_application()
        {
            // A new temporary folder and 16 random GUID bytes make the firmware unique to this
            // run, so a match on the device proves this file was copied.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            byte[] firmware = Guid.NewGuid().ToByteArray();
            File.WriteAllBytes(Path.Combine(folder, "garralia270app-offline.bin"), firmware);
            m_online.OfflineUpdateImages = new List<UpdateImage>
            {
                new UpdateImage { id = 1, imageType = UpdateImageType.Firmware, imageTypeDisplayName = "Firmware", imageDescription = "Firmware (offline)", version = 2716,
                    filePath = folder, fileName = "garralia270app-offline.bin", targetFilePath = "/home/", targetFileName = "garralia270app.img", tempFileName = "garralia270app.tmp" }
            };
            // The instrument's application is stopped first, so the check below shows that the
            // update started it again.
            Sh(Tal, "/sbin/garralia270stop");

            List<string> messages = PressUpdate();

            Assert.Equal(firmware, Installed(Tal, "/home/garralia270app.img"));
            Assert.True(Instrument.AppRuns());
            Assert.Equal("The device update has been completed. ", Assert.Single(messages));
            Assert.True(m_online.p_updateSuccess);
        }

        [Fact]
        public void Key_bits_show_the_webservice_key()
        {
            // No update runs here, so the single box recorded is the one the webservice key button
            // opens, and its text is 'True'.
            using (DialogDriver driver = new DialogDriver(null))
            {
                ((Button)m_online.Controls["btn_WebserviceKey"]).PerformClick();

                Assert.Equal("True", Assert.Single(driver.Messages));
            }
        }

        [Fact]
        public void TestFlash_writes_reads_back_and_removes_two_copies()
        {
            Directory.CreateDirectory(BusinessLogic.p_UpdateFolder);
            File.WriteAllBytes(BusinessLogic.p_UpdateFolder + "//firmware.tallalin", Guid.NewGuid().ToByteArray());
            // Boxes are turned off because no DialogDriver is running to close them during
            // TestFlash.
            m_online.ShowMessageBoxes = false;

            // With 2 copies, the status carries the compare result of copy 2. Afterwards no
            // garralia270app.* file is left on the 2xx.
            Assert.True(m_online.TestFlash(2));
            Assert.Contains("Compare: file copy 2 OK", m_status.Select(m => m.Trim()));
            Assert.Equal(string.Empty, Sh(Tal, "ls /home/garralia270app.* 2>/dev/null"));
        }

        [Theory]
        [InlineData("127.0.0.2", true, 7)]
        [InlineData("127.0.0.9", false, null)]
        public void Webservice_status_and_version(string address, bool answers, int? version)
        {
            Assert.Equal(answers, m_online.checkWsStatus(address));
            if (version.HasValue)
                Assert.Equal(version.Value, m_online.getWsVersion(address));
            else
                Assert.ThrowsAny<Exception>(() => m_online.getWsVersion(address));
        }

        [Theory]
        [InlineData(DeviceFamilyType.GARRALIA2xx, 270101, 100234, 2714, 7, 0, null)]
        [InlineData(DeviceFamilyType.GARRALIA340, 340207, 200517, 342, 0, 342, "{\"firmware\":\"3.4.2\",\"updatePackage\":\"3.4.2\"}")]
        public void GetDeviceInfo_reads_both_families(DeviceFamilyType family, int pcbNr, long equipmentNr, int firmware, int webService, int updatePackage, string apps)
        {
            // The same call reads both families. Only the 340 yields an update package number,
            // 342, and the apps JSON, and it reports webservice version 0.
            GARRALIADeviceInfo info = m_online.GetDeviceInfo(Utils.GetDeviceIPAdresse(family));

            Assert.Equal((pcbNr, equipmentNr, firmware, webService, updatePackage, apps),
                (info.p_PcbNr, info.p_EquipmentNr, info.p_FirmwareVersionNo, info.p_WebServiceVersionNo, info.p_UpdatePackageVersionNo, info.p_DeviceAppsVersionNo));
            Assert.Equal(family == DeviceFamilyType.GARRALIA340, info.p_DeviceType == DeviceType.deviceGT340);
        }

        [Fact]
        public void Key_upload_opened_from_MainForm_stores_the_key_on_the_2xx()
        {
            // Five 32-character GUID strings make a 160-character key unique to this run.
            string key = string.Concat(Enumerable.Repeat(Guid.NewGuid().ToString("N"), 5));
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdtkey");
            File.WriteAllText(file, key);
            bool pressed = false;
            // The key file path goes to the driver, which can hand it to the file dialog the
            // upload opens.
            using (DialogDriver driver = new DialogDriver(file))
            using (Timer press = new Timer { Interval = 100 })
            {
                // The timer ticks on the UI thread every 100 ms, also while the dialog opened from
                // the menu runs. It presses Upload once the dialog is visible.
                press.Tick += (s, e) =>
                {
                    frmKeyUpload dialog = Application.OpenForms.OfType<frmKeyUpload>().SingleOrDefault();
                    if (dialog != null && dialog.Visible && !pressed)
                    {
                        // Set before the click, so later ticks do not press again.
                        pressed = true;
                        // Clicked from the message loop, not inside this tick, so the driver's timer runs in the dialogs it opens.
                        dialog.BeginInvoke(new MethodInvoker(((Button)dialog.Controls["btn_UploadKey"]).PerformClick));
                    }
                };
                press.Start();
                ToolStripMenuItem menu = m_form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Name == "mnu_UploadKey");
                // Returns only after the dialog opened from the menu has closed, so both
                // assertions see the finished upload.
                menu.PerformClick();
            }

            Assert.True(pressed);
            Assert.Equal(key, Sh(Tal, "cat /home/garralia270app.key"));
        }
    }
}
