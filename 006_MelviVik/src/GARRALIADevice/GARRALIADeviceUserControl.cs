/*
 * Finds the connected instrument and relays update progress from OnlineMode and
 * UpdateFirmwareChecker to its progress bar and status label. RefreshAllPortComDevices tries each
 * address family in ADDRESS_FAMILIES order, and the first one that answers wins. If none answers,
 * it asks a single, reused UpdateChecker whether a Checker is present, and CheckerConnected
 * records the answer. Both updaters get delegates bound to this control's methods at construction.
 * Every UI change goes through OnUi, because those delegates may run on worker threads.
 * m_LastStatus keeps the last string status, so transfer and search messages can be replaced by it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using GARRALIA2xxDriverInstallation;
using MelviVik.GARRALIAChecker;
using MelviVik.TALLALIN;

namespace MelviVik.GARRALIADevice
{
    /// <summary>
    /// The device panel: finds the connected instrument (its address answering on the SSH port, or
    /// the Checker on a serial port), holds the default or a custom address, the force-update box,
    /// the progress bar and the status line, and hosts OnlineMode in its update panel.
    /// </summary>
    public partial class GARRALIADeviceUserControl : UserControl
    {
        /// <summary>
        /// GARRALIA_NONE means nothing was found, GARRALIA means an address family answered, and
        /// CHECKER means the serial-port Checker answered.
        /// </summary>
        public enum DeviceTypeDetected { GARRALIA_NONE, GARRALIA, CHECKER }

        /// <summary>
        /// The families found by their address, in the order they are tried.
        /// </summary>
        private static readonly DeviceFamilyType[] ADDRESS_FAMILIES = { DeviceFamilyType.TALLALIN, DeviceFamilyType.GARRALIA340, DeviceFamilyType.RAPsodyBox };

        private readonly SoftwareCode m_SoftwareCode;
        private readonly bool m_Hidden;
        private DeviceFamilyType m_CurrentConnectedDeviceFamily = DeviceFamilyType.Unknown;
        private DeviceTypeDetected m_DeviceConnect = DeviceTypeDetected.GARRALIA_NONE;
        private string m_IpAddress = "?";
        /// <summary>
        /// Only string messages passed to UpdateStatus set this field; transfer and search texts
        /// never do.
        /// </summary>
        private string m_LastStatus = string.Empty;
        private readonly List<Thread> m_ListThreadsForm = new List<Thread>();

        public GARRALIADeviceUserControl(SoftwareCode softwareCode, bool hidden = false)
        {
            InitializeComponent();

            m_SoftwareCode = softwareCode;
            m_Hidden = hidden;

            Online = new OnlineMode(this);
            Online.p_DelegateSetupProgressBar = SetupProgressBar;
            Online.p_DelegateUpdateProgressBar = UpdateProgressBar;
            // The += adds UpdateStatus to whatever the delegate already holds, while the other
            // three assignments replace theirs.
            Online.p_DelegateUpdateStatus += UpdateStatus;
            Online.enabledForceUpdateCheckBoxDelegate = EnableForceUpdateCheckBox;
            pnl_Update.Controls.Add(Online);

            // The Checker updater shares the same progress bar and status label through its own
            // delegates.
            p_updateFirmwareChecker = new UpdateFirmwareChecker();
            p_updateFirmwareChecker.delegateSetupProgressBar = SetupProgressBar;
            p_updateFirmwareChecker.delegateUpdateProgressBarChecker = UpdateProgressBar;
            p_updateFirmwareChecker.delegateUpdateStatus = UpdateStatus;

            // The bottom panel stays hidden until DisplayPnlBottom(true) is called.
            DisplayPnlBottom(false);
        }

        public OnlineMode Online { get; }
        public Panel UpdatePanel { get { return pnl_Update; } }
        public ProgressBar _ProgressBar { get { return progressBar; } }

        public SoftwareCode p_softwareCode { get { return m_SoftwareCode; } }
        public SoftwareCode _SoftwareCode { get { return m_SoftwareCode; } }
        public GARRALIA.SharedClasses.Enums.Environment p_Environment { get; set; }
        public int p_versionApp { get; set; }

        public DeviceFamilyType CurrentConnectedDeviceFamily { get { return m_CurrentConnectedDeviceFamily; } }
        public DeviceTypeDetected DeviceConnect { get { return m_DeviceConnect; } }
        public DeviceFamilyType DeviceUpdated { get; set; }
        public DeviceFamilyType p_ButtonDeviceFamilyTypeClicked { get; set; }
        public GARRALIADeviceInfo CurrentConnectedDevice { get; set; }
        public GARRALIADeviceInfo deviceInfo2xx_340 { get; set; }

        public GARRALIA340Client p_GARRALIA340 { get; } = new GARRALIA340Client();
        public GARRALIAChecker.UpdateChecker p_Checker { get; set; }
        public UpdateFirmwareChecker p_updateFirmwareChecker { get; set; }

        /// <summary>
        /// Set once the panel is gone, so the Checker's watch loop ends.
        /// </summary>
        public bool CloseForm { get; private set; }

        public bool ForceUpdateChecked { get { return chk_ForceUpdate.Checked; } }

        /// <summary>
        /// The address the update goes to: the family's default or the typed one, "?" when the typed
        /// one is no IPv4 address.
        /// </summary>
        public string IpAddress { get { return m_IpAddress; } }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A hidden control skips probing on load; its owner can call RefreshAllPortComDevices
            // or ManageScanPortCom(true) later.
            if (!m_Hidden)
            {
                RefreshAllPortComDevices();
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            CloseForm = true;
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Looks for a connected instrument: first the families found by their address, then the
        /// Checker on its serial port.
        /// </summary>
        public void RefreshAllPortComDevices()
        {
            // If two families answer, the one earlier in ADDRESS_FAMILIES is selected and the rest
            // are not tried.
            foreach (DeviceFamilyType family in ADDRESS_FAMILIES)
            {
                if (DeviceDetection.IsDeviceConnected(family))
                {
                    m_DeviceConnect = DeviceTypeDetected.GARRALIA;
                    SetCurrentDeviceSelected(family);
                    return;
                }
            }
            // The Checker is created on the first refresh that finds no address family, and reused
            // afterwards.
            if (p_Checker == null)
            {
                p_Checker = new GARRALIAChecker.UpdateChecker(this);
            }
            CheckerConnected(p_Checker.IsCheckerConnected());
        }

        public void ManageScanPortCom(bool scan)
        {
            if (scan)
            {
                RefreshAllPortComDevices();
            }
        }

        public void CheckerConnected(bool isConnected)
        {
            // Once an address family has set GARRALIA, Checker reports change nothing; no code in
            // this class sets the value back.
            if (m_DeviceConnect == DeviceTypeDetected.GARRALIA)
            {
                return;
            }
            m_DeviceConnect = isConnected ? DeviceTypeDetected.CHECKER : DeviceTypeDetected.GARRALIA_NONE;
            if (isConnected)
            {
                // On disconnect CurrentConnectedDevice is left as it was; only the family and the
                // label change.
                CurrentConnectedDevice = p_Checker.p_deviceInfo;
            }
            SetCurrentDeviceSelected(isConnected ? DeviceFamilyType.Checker : DeviceFamilyType.Unknown);
        }

        public void SearchingComPort(bool searching)
        {
            // When the search ends, the label returns to the last update status instead of staying
            // blank.
            ShowStatus(searching ? "Searching for a Checker on the serial ports." : m_LastStatus);
        }

        public void SetCurrentDeviceSelected(DeviceFamilyType family)
        {
            m_CurrentConnectedDeviceFamily = family;
            p_ButtonDeviceFamilyTypeClicked = family;
            InitInfoDevice(family);
        }

        public void InitInfoDevice(DeviceFamilyType family)
        {
            // For GARRALIA340 the label reads "Connected: GARRALIA340 at " followed by the address
            // Utils returns for that family.
            string text = family == DeviceFamilyType.Unknown ? "No instrument found."
                : family == DeviceFamilyType.Checker ? "Connected: Checker"
                : "Connected: " + family + " at " + Utils.GetDeviceIPAdresse(family);
            OnUi(() => lbl_Device.Text = text);
        }

        public void ValidateIPAddress(bool showMessage)
        {
            OnUi(() =>
            {
                // With the default address chosen, the result follows the currently connected
                // family, and no check is made.
                if (!rb_Custom.Checked)
                {
                    m_IpAddress = Utils.GetDeviceIPAdresse(m_CurrentConnectedDeviceFamily);
                    return;
                }
                IPAddress address;
                // TryParse accepts short forms such as "192.168.1" as IPv4, so the four-part split
                // check rejects them, and they end as "?".
                if (IPAddress.TryParse(txt_IpAddress.Text, out address) && address.AddressFamily == AddressFamily.InterNetwork
                    && txt_IpAddress.Text.Split('.').Length == 4)
                {
                    m_IpAddress = txt_IpAddress.Text;
                    return;
                }
                m_IpAddress = "?";
                if (showMessage)
                {
                    MessageBox.Show("No correct IP address: " + txt_IpAddress.Text, "Custom address", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            });
        }

        public void EnableRadioBtnCustom(bool enable)
        {
            // rb_Custom.Enabled is set first, and the text box is enabled only when enable is true
            // and the custom address is chosen.
            OnUi(() => txt_IpAddress.Enabled = (rb_Custom.Enabled = enable) && rb_Custom.Checked);
        }

        /// <summary>
        /// Lets the address be chosen, or not (after an update of a family with a fixed address).
        /// </summary>
        public void EnableControl(bool enable)
        {
            // The chained assignment sets both radio buttons to enable before the text box test
            // uses the value.
            OnUi(() => txt_IpAddress.Enabled = (rb_Default.Enabled = rb_Custom.Enabled = enable) && rb_Custom.Checked);
        }

        public void EnableForceUpdateCheckBox(bool enable)
        {
            OnUi(() => chk_ForceUpdate.Enabled = enable);
        }

        public void SetForceUpdateChecker(bool forceUpdate)
        {
            // Only the updater's flag changes; the check box keeps its state.
            p_updateFirmwareChecker.ForceUpdate = forceUpdate;
        }

        public void AddElementInListThreadsForm(Thread thread)
        {
            m_ListThreadsForm.Add(thread);
        }

        public void DisplayPnlBottom(bool display)
        {
            OnUi(() => pnl_Bottom.Visible = display);
        }

        public void ModifyVisibleProgressBar(bool visible)
        {
            OnUi(() => progressBar.Visible = visible);
        }

        /// <summary>
        /// After an update the status line keeps the update's last message.
        /// </summary>
        public void ModifyTextLabelUpdateStatus()
        {
            OnUi(() => lbl_UpdateStatus.Text = "Last update: " + m_LastStatus);
        }

        public void SetupProgressBar(int min, int max, int value)
        {
            OnUi(() =>
            {
                progressBar.Minimum = min;
                progressBar.Maximum = max;
                // Minimum and Maximum are set before Value, and Value is clamped into that range
                // because ProgressBar rejects values outside it; for 0, 100 and 120 the bar shows
                // 100.
                progressBar.Value = Math.Max(min, Math.Min(max, value));
            });
        }

        public void UpdateProgressBar(int value)
        {
            // The clamp uses the bounds last set by SetupProgressBar.
            OnUi(() => progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value)));
        }

        public void UpdateStatus(object msg)
        {
            // Messages that are not strings are ignored.
            if (msg is string)
            {
                m_LastStatus = (string)msg;
                ShowStatus(m_LastStatus);
            }
        }

        public void sshCp_OnTransferStart(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            ShowStatus("Transferring " + Path.GetFileName(src));
        }

        public void sshCp_OnTransferProgress(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            // The check avoids dividing by zero, and 100L keeps the product in long range on large
            // files; 512 of 2048 bytes shows "25 %".
            if (totalBytes > 0)
            {
                ShowStatus("Transferring " + Path.GetFileName(src) + ": " + (100L * transferredBytes / totalBytes) + " %");
            }
        }

        public void sshCp_OnTransferEnd(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            // Puts back the last update status once a file transfer ends.
            ShowStatus(m_LastStatus);
        }

        private void ShowStatus(string text)
        {
            OnUi(() => lbl_UpdateStatus.Text = text);
        }

        private void rb_Custom_CheckedChanged(object sender, EventArgs e)
        {
            txt_IpAddress.Enabled = rb_Custom.Checked;
        }

        private void chk_ForceUpdate_CheckedChanged(object sender, EventArgs e)
        {
            Online.ChangeForceUpdate(chk_ForceUpdate.Checked);
        }

        private void OnUi(MethodInvoker action)
        {
            // Invoke is synchronous, so a worker thread waits until the UI thread has run the
            // action.
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
