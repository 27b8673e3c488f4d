using System;
using System.IO;
using System.Linq;
using GARRALIA.SharedClasses.Helpers;
using MelviVik.Properties;

namespace MelviVik
{
    /// <summary>
    /// The sensor flasher of the main window (MelviVik.UpdateChecker).
    /// </summary>
    public partial class MainForm
    {
        private CheckerCommunication m_sensor = new CheckerCommunication();

        /// <summary>
        /// Opens the sensor's port (the saved Checker port, else the first one listed) and flashes
        /// the bundled MelviVik_V&lt;VersionNumber&gt;.bin: Launch updates old sensors only,
        /// LaunchAdvance all of them. Progress and messages come back through the form.
        /// </summary>
        public void FlashSensor(bool advance)
        {
            string port = Settings.Default.Input_CheckerCOMPort_DefaultValue;
            if (port == string.Empty)
                port = SharedMethods.GetPortsName_Sort().FirstOrDefault();
            if (VersionNumber == null)
                VersionNumber = Path.GetFileNameWithoutExtension(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "GARRALIAChecker"), "MelviVik_V*.bin").Max()).Substring("MelviVik_V".Length);
            // The device panel's Checker holds the port: its watch stops and the flasher talks through it.
            if (devicePanel.p_Checker != null)
            {
                devicePanel.p_Checker.KillThreadCheckConnectionChecker();
                m_sensor = devicePanel.p_Checker.p_checkerCommunication;
            }
            m_sensor.OpenPort(port, 9600);
            UpdateChecker flasher = new UpdateChecker(this, m_sensor);
            if (advance)
                flasher.LaunchAdvance();
            else
                flasher.Launch();
        }

        private void menuUpdateSensor_Click(object sender, EventArgs e)
        {
            FlashSensor(false);
        }

        private void menuUpdateSensorAdvanced_Click(object sender, EventArgs e)
        {
            FlashSensor(true);
        }
    }
}
