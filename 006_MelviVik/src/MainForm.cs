using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Classes;
using GARRALIA.SharedClasses.Enums;
using MelviVik.GARRALIAChecker;
using MelviVik.GARRALIADevice;
using MelviVik.TALLALIN;

namespace MelviVik
{
    /// <summary>
    /// Main window of the updater: the device panel, a log box and a progress bar.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Product code and licence file the program runs with; the device panel reads them.
        /// </summary>
        public static SoftwareCode SOFTWARECODE;
        public static string licensePath;

        private WS_Enums.WSOrbtainTokenAndOrIdType m_tokenType;
        private GARRALIADeviceUserControl devicePanel;

        public MainForm(string licenseFullFileName, SoftwareCode softwareCode, WS_Enums.WSOrbtainTokenAndOrIdType tokenType)
        {
            InitializeComponent();
            licensePath = licenseFullFileName;
            SOFTWARECODE = softwareCode;
            m_tokenType = tokenType;
            devicePanel = new GARRALIADeviceUserControl(softwareCode) { Dock = DockStyle.Top };
            Controls.Add(devicePanel);
            // Docked below the menu.
            Controls.SetChildIndex(devicePanel, Controls.IndexOf(menuStrip));
        }

        /// <summary>
        /// The one way to the key upload dialog; a 2xx instrument takes the GARRALIA27x key path.
        /// </summary>
        private void mnu_UploadKey_Click(object sender, EventArgs e)
        {
            DeviceFamilyType family = devicePanel.CurrentConnectedDeviceFamily;
            using (frmKeyUpload form = new frmKeyUpload(family == DeviceFamilyType.TALLALIN ? DeviceFamilyType.GARRALIA27x : family))
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Firmware version of the sensor image to flash (file MelviVik_V&lt;VersionNumber&gt;.bin).
        /// </summary>
        public string VersionNumber { get; set; }

        public bool IsOldDevice { get; set; }

        /// <summary>
        /// Appends a line to the log box, in bold when asked; callable from any thread.
        /// </summary>
        public void LogMessageEvent(string message, bool bold)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string, bool>(LogMessageEvent), message, bold);
                return;
            }
            rtbLog.AppendText(message, Color.Black, bold);
        }

        public void UpdateProgressBar(string message, int value)
        {
            if (message != string.Empty)
                lblStatus.Text = message;
            progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
        }

        public void UpdatePluginCode(bool update)
        {
            if (update)
                LogMessageEvent("Plugin code updated.", false);
        }

        public void UpdateData(bool update)
        {
            if (update)
                LogMessageEvent("Data updated.", false);
        }

        /// <summary>
        /// Lists the serial ports of this PC in the log box, and takes whether the sensor on the
        /// flasher's port is an old one from its identification.
        /// </summary>
        public void GetPortInformation()
        {
            IsOldDevice = m_sensor.OldDevice;
            LogMessageEvent("Serial ports: " + string.Join(", ", SerialPort.GetPortNames()), false);
        }
    }
}
