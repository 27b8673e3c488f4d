/*
 * Finds a checker device on the serial ports, watches it and flashes new firmware to it. The
 * constructor creates the update folder and, unless waitUpdate is set, calls Scan, which starts
 * the IsConnected polling thread while threadIsStart is false and then probes the saved port and
 * every other port through FindChecker and CheckerFindPortCom. Between rounds the polling thread
 * sleeps 250 ms. Each round runs under m_pollLock, reads the unique ID, reports changes through
 * CheckConnection and rescans on loss, and it skips its work while m_waitUpdateFinish or
 * m_waitScan is set. UpdateFirmware(bool, OnlineMode) checks the license, takes a local or
 * downloaded image, compares its x.y.z version with m_firmware and flashes it. All these methods
 * share the port name held in the setting Input_CheckerCOMPort_DefaultValue.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GARRALIA.SharedClasses;
using WebserviceInterface;
using MelviVik.TALLALIN;
using MelviVik.GARRALIADevice;
using MelviVik.Business;
using MelviVik.Update;
using System.IO;
using System.Configuration;
using MelviVik.License;
using System.Net.NetworkInformation;
using Enums = GARRALIA.SharedClasses.Enums;

namespace MelviVik.GARRALIAChecker
{
    /// <summary>
    /// One CheckerCommunication serves the whole lifetime of an instance. The polling thread, Scan
    /// and the update methods all read and write m_checkerConnected, m_deviceInfo and
    /// m_oldFirmware.
    /// </summary>
    public class UpdateChecker
    {
        #region Private

        /// <summary>
        /// The checker constant.
        /// </summary>
        private const int CURRENT_CENTURY = 2000;
        /// <summary>
        /// Firmware builds below this are old; see InitOldFirmware.
        /// </summary>
        public const int OLD_FIRMWARE_VERSION = 400;
        /// <summary>
        /// If the revision read from the device is below this value, InitOldFirmware reports the
        /// version as 3.1.revision, whatever major and minor numbers were read.
        /// </summary>
        private const int OLD_UPDATE_FIRMWARE_VERSION = 480;
        /// <summary>
        /// Null until a checker is identified. CheckerFindPortCom and InitDeviceInfo replace it,
        /// and the EquipmentNumber setter creates it if it is missing.
        /// </summary>
        private GARRALIADeviceInfo m_deviceInfo;
        private ExtranetProxy m_Extranet;
        /// <summary>
        /// The only serial link to the checker. It is created in the constructor and used by the
        /// polling thread, by Scan and by the flashing code.
        /// </summary>
        private CheckerCommunication m_checkerCommunication;
        /// <summary>
        /// Holds the OnlineMode from the last UpdateFirmware call that passed one. While it is
        /// null, ChangeStatusProgressBar shows nothing.
        /// </summary>
        private OnlineMode online;
        /// <summary>
        /// Host control: its CloseForm flag ends polling and port searches, and it supplies the
        /// progress bar and the CheckerConnected callback.
        /// </summary>
        private GARRALIADeviceUserControl uc;
        /// <summary>
        /// Reassigned from uc.CheckerConnected on each CheckConnection call.
        /// </summary>
        private Connection connectionChecker;

        /// <summary>
        /// Passed as the application name to the ExtranetProxy instances.
        /// </summary>
        private string APPNAME;               //get type of software

        // For license
        private string m_CustomLicenseFilePath = "";                //change this to change the default license file leave blank to insure the default one is used

        /// <summary>
        /// Dotted version such as "3.1.450" set by InitOldFirmware, or "0" when the parts do not
        /// parse. CheckVersion compares it with the version of the image.
        /// </summary>
        private string m_firmware;
        /// <summary>
        /// Serial ID returned by IdentifySensor. InitDeviceInfo copies it into the device info.
        /// </summary>
        private string _pcbSerialId;
        private string m_serialID;
        /// <summary>
        /// Set by the polling thread on its first active round. While it is false, every Scan
        /// starts a new polling thread.
        /// </summary>
        private bool threadIsStart;
        /// <summary>
        /// Copied from the last UpdateFirmware call. When true, CheckVersion reports an update
        /// whatever the versions are.
        /// </summary>
        bool m_forceUpdate;
        /// <summary>
        /// Passed to every data read and write and to Update. InitOldFirmware sets it, and
        /// ReadWriteDataChecker clears it after the data is rewritten.
        /// </summary>
        private bool m_oldFirmware;
        /// <summary>
        /// Written by Scan, by each poll round and by CheckConnection.
        /// </summary>
        private bool m_checkerConnected;
        /// <summary>
        /// Major, minor and revision joined as digits. It is sent to the extranet as
        /// firmwareVersionNo.
        /// </summary>
        private int m_checkerFirmwareVersion;
        /// <summary>
        /// Raw revision as read from the device, before any joining.
        /// </summary>
        private int m_firmwareRevision;
        /// <summary>
        /// Snapshot of RS232.ListComPort taken by FindStringInList. Each Scan clears it.
        /// </summary>
        private List<string> listPortCom;
        /// <summary>
        /// While true, poll rounds do nothing, so they do not touch the port during an update.
        /// </summary>
        private bool m_waitUpdateFinish;
        /// <summary>
        /// True for the duration of a Scan, so poll rounds skip while ports are being probed.
        /// </summary>
        private bool m_waitScan;
        // Held by each round of the poll, so the update waits for the round in progress.
        private readonly object m_pollLock = new object();
        /// <summary>
        /// Extranet Environment, Test or Production.
        /// </summary>
        private Enums.Environment m_environment; 
        /// <summary>
        /// Thread running IsConnected. Only KillThreadCheckConnectionChecker stops it early.
        /// </summary>
        private Thread checkConnectionChecker;

        #endregion
        #region Public

        /// <summary>
        /// Delegate used to notify the connection state of the checker.
        /// </summary>
        /// <param name="isConnected">True if connected, false if not.</param>
        public delegate void Connection(bool isConnected);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userCtrl">GARRALIAUserControl</param>
        public UpdateChecker(GARRALIADeviceUserControl userCtrl, bool waitUpdate = false)
        {
            // Any failure to create the folder is rethrown, so the constructor throws before
            // anything else is set up.
            Helpers.General.CreateCheckerUpdateFolder();
            uc = userCtrl;
            m_checkerCommunication = new CheckerCommunication();

            APPNAME = "GARRALIADynamicUpdate";
            m_CustomLicenseFilePath = "";      //change this to change the default license file leave blank to insure the default one is used
            // In the constructor, only the base URL of this proxy is read. UpdateFirmware builds
            // its own proxy.
            m_Extranet = new ExtranetProxy("", "", APPNAME, true);
            // The environment is Test when the base URL contains "extranet-test" and Production
            // otherwise. It is passed on with forced device update requests.
            m_environment = m_Extranet.GetBaseUrl().Contains("extranet-test") ? Enums.Environment.Test : Enums.Environment.Production;
            listPortCom = new List<string>();
            // Starting from false lets the first Scan start the polling thread.
            threadIsStart = false;

            m_waitScan = false;
            m_forceUpdate = false;

            // Check if a port was manually selected
            if(!waitUpdate)
            {
                // Find the debugger connected to RS232 
                Scan();
            }
        }

        /// <summary>
        /// Get or set the WaitUpdateFinish flag.
        /// </summary>
        public bool WaitUpdateFinish
        {
            get { return m_waitUpdateFinish; }
            // Setting the flag waits for any poll round in progress to finish, so once it is set
            // to true no round touches the port until it is cleared. The getter takes no lock.
            set { lock (m_pollLock) { m_waitUpdateFinish = value; } }
        }

        /// <summary>
        /// Get or set the IsNoApp flag.
        /// </summary>
        public bool IsNoApp
        {
            // When IsNoApp is true, UpdateFirmware uses the local images even if a network is
            // available.
            get { return m_checkerCommunication.IsNoApp; }
            set { m_checkerCommunication.IsNoApp = value; }
        }

        /// <summary>
        /// The checker as the device panel and UpdateFirmwareChecker see it.
        /// </summary>
        public string p_firmware { get { return m_firmware; } }
        public int p_FirmwareRevision { get { return m_firmwareRevision; } }
        public bool p_OldFirmware { get { return m_oldFirmware; } set { m_oldFirmware = value; } }
        public GARRALIADeviceInfo p_deviceInfo { get { return m_deviceInfo; } }
        public CheckerCommunication p_checkerCommunication { get { return m_checkerCommunication; } }
        public bool p_UnauthorizedAccessPortCom { get { return m_checkerCommunication.UnauthorizedAccessPortCom; } }
        /// <summary>
        /// The message is built from the port name at the moment it is read.
        /// </summary>
        public string p_messageUnauthorizedAccessPortCom { get { return "Serial Port " + m_checkerCommunication.PortName + " is busy !!!"; } }
        /// <summary>
        /// Returns the same flag as DeviceChecker.
        /// </summary>
        public bool IsCheckerConnected() { return m_checkerConnected; }
        public void Enable_Debug() { m_checkerCommunication.Enable_Debug(); }

        /// <summary>
        /// Flashes the file on a thread; p_checkerCommunication.UpdateFinish and
        /// SuccessUpdateFirmware tell when it ended and how. The caller holds WaitUpdateFinish.
        /// </summary>
        public void UpdateFirmware(string file)
        {
            // Flashes the given file with the current m_oldFirmware flag, without any license or
            // version check. The thread is a background thread, so it does not keep the process
            // running.
            new Thread(() =>
            {
                // The result is stored before UpdateFinish is set, so a caller that waits for
                // UpdateFinish then reads the outcome.
                m_checkerCommunication.SuccessUpdateFirmware = m_checkerCommunication.Update(file, m_oldFirmware, this, null);
                m_checkerCommunication.UpdateFinish = true;
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Get or set the user control.
        /// </summary>
        public GARRALIADeviceUserControl UserControl
        {
            get { return uc; }
        }

        /// <summary>
        /// Get or set the flag to know if the checker is connected or not.
        /// </summary>
        public bool DeviceChecker
        {
            get { return m_checkerConnected; }
        }

        /// <summary>
        /// Get or set the EquipmentNumber.
        /// </summary> 
        public Int64 EquipmentNumber
        {
            // Returns 0 while no device info exists. A poll round treats 0 on a connected checker
            // as a reason to rescan.
            get { return m_deviceInfo == null ? 0 : m_deviceInfo.p_DeviceNr; }
            set
            {
                // Setting a number before any checker is found creates an empty device info to
                // hold it.
                if (m_deviceInfo == null)
                    m_deviceInfo = new GARRALIADeviceInfo();
                m_deviceInfo.p_DeviceNr = value;
            }
        }

        /// <summary>
        /// Get or set the DeviceType.
        /// </summary>
        public string DeviceType
        {
            // Requires m_deviceInfo to be set, which means a checker must have been identified or
            // EquipmentNumber assigned.
            get { return m_deviceInfo.p_DeviceType.ToString(); }
        }

        /// <summary>
        /// Check if the sensor is connected.
        /// </summary>
        public void IsConnected()
        {
            // Runs until the host form closes, then falls through to close the port.
            while (!uc.CloseForm)
            {
                // For software code 8 the loop only sleeps.
                if (uc._SoftwareCode != (Enums.SoftwareCode)8)
                {
                    if (!threadIsStart)
                    {
                        // Marks the poll as started, so later Scans do not start another thread.
                        threadIsStart = true;
                    }

                    //Debugger connected in COM 1
                    if (uc.DeviceConnect == GARRALIADeviceUserControl.DeviceTypeDetected.CHECKER ||
                        uc.DeviceConnect == GARRALIADeviceUserControl.DeviceTypeDetected.GARRALIA_NONE)//Device connected to software
                    {
                        // The lock is held for the whole round, so the WaitUpdateFinish setter
                        // blocks until the round ends.
                        lock (m_pollLock)
                        if (m_waitUpdateFinish == false && m_waitScan == false)
                        {
                            try
                            {
                                // The previous state is kept so that the disconnect callback fires
                                // only on a change from connected to disconnected.
                                bool wasCheckerConnected = m_checkerConnected;

                                bool isPortOpen = m_checkerCommunication.IsOpen();
                                // ReadUniqueId reopens the saved port and queries the device. If
                                // the checker was marked disconnected, it also fires
                                // CheckConnection(true).
                                bool gotUniqueId = ReadUniqueId();
                                // The checker counts as connected only when the port is open and
                                // the ID read succeeded.
                                m_checkerConnected = isPortOpen && gotUniqueId;

                                // The checker answers but its equipment number is unknown, so a
                                // Scan runs and CheckerFindPortCom fills m_deviceInfo. The Scan
                                // runs on this thread while the lock is held.
                                if(m_checkerConnected && EquipmentNumber == 0)
                                {
                                    Scan();
                                }

                                //Debugger disconnected
                                if (!m_checkerConnected)
                                {
                                    // The callback fires once when the checker is lost, not on
                                    // every disconnected round.
                                    if (wasCheckerConnected != m_checkerConnected) // check if connected flag is changed, so checker disconnected
                                        CheckConnection(false);
                                    // The port is marked closed before the rescan probes the ports
                                    // again.
                                    m_checkerCommunication.ModifyPortState((int)CheckerCommunication.PortState.Closed);
                                    // While disconnected, every round rescans all ports through
                                    // FindChecker.
                                    Scan();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error " + ex.Message);
                            }
                        }
                    }
                }

                // The thread also sleeps on rounds that were skipped, so the loop never spins.
                Thread.Sleep(250);
            }
            // The port is closed only after the form asks to close.
            CloseCheckerPort();
        }

        /// <summary>
        /// Scan all port COM for find checker, check if connected check checker information.
        /// </summary>
        /// <param name="refresh">Flag to refresh the Checker.</param>
        private void Scan(bool refresh = false)
        {
            try
            {
                // Nothing is probed once the host form is closing.
                if (uc.CloseForm == false)
                {
                    // Poll rounds skip while this is set. The finally block clears it even after
                    // an exception.
                    m_waitScan = true;
                    if (!threadIsStart)
                    {
                        // Because the constructor calls Scan, the poll starts at construction
                        // unless waitUpdate was passed.
                        checkConnectionChecker = new Thread(this.IsConnected);
                        checkConnectionChecker.IsBackground = true;
                        checkConnectionChecker.Start();
                    }

                    listPortCom.Clear();
                    // Returns an index into RS232.ListComPort, or -1 when no port answered.
                    int nResult = FindChecker();
                    m_checkerConnected = nResult == -1 ? false : true;
                    
                    //Find new port com
                    if (m_checkerConnected)
                    {
                        // The saved port becomes the name at the found index, for example index 2
                        // of COM1, COM3, COM5 saves "COM5".
                        Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue = RS232.ListComPort[nResult];
                    }

                    if (!m_checkerConnected)
                    {
                        // If nothing was found but the saved port still reports as connected, it
                        // is closed and marked closed.
                        if (m_checkerCommunication.IsConnected(Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue))
                        {
                            // Close port if the checker was disconnected.
                            m_checkerCommunication.ClosePort_();
                            m_checkerCommunication.ModifyPortState((int)CheckerCommunication.PortState.Closed);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.GetType();
            }
            finally
            {
                // Cleared on every exit path, so polling resumes after a failed scan.
                m_waitScan = false;
            }
        }

        /// <summary>
        /// Aborts the polling thread only while it is alive, then drops the reference.
        /// threadIsStart stays true, so a later Scan does not start a new poll.
        /// </summary>
        public void KillThreadCheckConnectionChecker()
        {
            if (checkConnectionChecker != null)
            {
                if (checkConnectionChecker.IsAlive)
                {
                    checkConnectionChecker.Abort();
                    checkConnectionChecker = null;
                }
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Find the port for the Checker.
        /// </summary>
        private int FindChecker()
        {
            bool connected = false;
            int i = 0;
            // Stays -1 when no port name is saved, when the saved name is missing from the port
            // list, or when settings cannot be read.
            int currIndex = -1;
            try
            {
                //Check if there is a port-com in config file (last time when user used checker)
                if (Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue != "")
                    currIndex = FindStringInList(Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue);  //Find the index of port com in List

                // The saved port is tried first, and the index of a hit is returned as is.
                if (currIndex > -1)
                {
                    i = currIndex;
                    //Try port com from config file
                    connected = CheckerFindPortCom(Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue);
                }
            }
            catch (ConfigurationErrorsException)//Settings Not find as attribute "Input_DebuggerSerialPort_DefaultValue"
            {
            }
            //try all ports
            if (!connected)
            {
                // The full search starts from index 0 again, so the saved port may be probed a
                // second time.
                i = 0;
                //Try all port because Debugger is not find in last port
                string[] comPorts = RS232.ListComPort;
                // Stops at the first port that answers or when the form closes. For example, with
                // COM1, COM3, COM5 and the checker on COM5, indexes 0 and 1 fail and 2 is
                // returned.
                while (i < comPorts.Length && !connected && !uc.CloseForm)
                {
                    connected = CheckerFindPortCom(comPorts[i]);
                    if (!connected)
                    {
                        i++;
                        // Tells the host that the search goes on after each failed port.
                        uc.SearchingComPort(true);
                    }
                }
            }
            if (!connected)
            {
                // Returns -1 both when no port answered and when the form closed mid-search.
                i = -1;
                uc.SearchingComPort(false);
            }

            return i;
        }

        /// <summary>
        /// Find the string in the port list.
        /// </summary>
        /// <param name="portCom">The Port com.</param>
        /// <returns></returns>
        private int FindStringInList(string portCom)
        {
            // Stays -1 when the name is not listed or the port list cannot be read.
            int found = -1;
            try
            {
                // Replaces the stored snapshot with the ports present now.
                listPortCom = new List<string>(RS232.ListComPort);
                bool stringInCom = false;
                // The loop stops at the first port whose name matches exactly.
                for (int j = 0; j < listPortCom.Count && stringInCom == false; j++)
                {
                    if (listPortCom[j] == portCom)
                    {
                        stringInCom = true;
                        found = j;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return found;
        }

        /// <summary>
        /// Read the bynamic Unique id.
        /// </summary>
        /// <returns></returns>
        private bool ReadUniqueId()
        {
            // Always queries the saved port, not the port the last scan opened.
            string portCom = Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue;
            // The result of opening the port is not checked. The ID read alone decides the
            // outcome.
            OpenCheckerPort(portCom);
            string pcbSerialId = string.Empty;
            bool isDone = m_checkerCommunication.readUniqueID(ref pcbSerialId);
            // Reports a reconnection once. CheckConnection then sets m_checkerConnected to true,
            // so later rounds do not report it again.
            if (isDone && m_checkerConnected == false)
            {
                CheckConnection(true);
            }
            return isDone;
        }

        /// <summary>
        /// Test network connection.
        /// </summary>
        /// <returns>True if connected, false if not.</returns>
        private bool TestNetworkConnection()
        {
            // This only tells whether some network interface is up, not whether the extranet can
            // be reached.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Update the firmware installed on the checker.
        /// </summary>
        /// <returns></returns>
        public bool UpdateFirmware(bool forceUpdate = false, OnlineMode online_ = null)
        {
            // Kept in a field so that the helper methods called below use the same setting.
            m_forceUpdate = forceUpdate;
            // Poll rounds skip for the whole run. The finally block clears the flag even on
            // failure.
            m_waitUpdateFinish = true;
            // Passing null keeps the OnlineMode from an earlier call.
            if (online_ != null)
                online = online_;
            bool success = true;
            try
            {
                if (online != null)
                {
                    // Controls stay disabled during the run and are re-enabled in the finally
                    // block.
                    online.EnableControls(false);
                    ChangeStatusProgressBar("Checking DynamicUpdate software license");
                }

                //license
                LicenseLogic licLogic = new LicenseLogic(m_CustomLicenseFilePath);
                licLogic.CheckActiveLicence();

                // The update is refused only when an OnlineMode is set, does not ignore invalid
                // licenses, and the license check fails. Without an OnlineMode, the license result
                // does not stop the update.
                if (online != null && !online.IgnoreInvalidLicense && !licLogic.CheckActiveLicence())
                {
                    online.p_DelegateUpdateStatus("No valid DynamicUpdate software license! Device will not be updated.");
                }
                else
                {
                    // Refreshes m_deviceInfo only when the port is open. Otherwise the info read
                    // by CheckerFindPortCom stays. If there is none, setting its version throws
                    // and the run returns false.
                    InitDeviceInfo();
                    ChangeStatusProgressBar("Valid DynamicUpdate software license");
                    ExtranetProxy extranet = new ExtranetProxy("", "", APPNAME, true);

                    UpdateRequestResponse updateResponse;
                    ExtranetProxyClient extranetClient = new ExtranetProxyClient("", "", m_CustomLicenseFilePath);

                    //create update request
                    HardwareUpdateRequest updateRequest = new HardwareUpdateRequest();
                    // The integer form of the version found by InitOldFirmware, e.g. 3.1.450
                    // becomes 31450.
                    m_deviceInfo.firmwareVersionNo = m_checkerFirmwareVersion;

                    // This software code with version number 5 is requested both as the requesting
                    // and as the updating software.
                    updateRequest.deviceInfo = m_deviceInfo;
                    updateRequest.requestingSoftwareInfo.softwareCode = Enums.SoftwareCode.DynamicUpdate;
                    updateRequest.requestingSoftwareInfo.versionNo = Helpers.General.GetAppVersion();
                    updateRequest.updatingSoftwareInfo.softwareCode = Enums.SoftwareCode.DynamicUpdate;
                    updateRequest.updatingSoftwareInfo.versionNo = 5; //5 is checker soft update checkerbootloader

                    // The request is made before the network test and is also made on the offline
                    // path. Its response is used only on the online path.
                    ExtranetResponse extranetResponse = extranet.CreateUpdateRequest(updateRequest);

                    success = true;
                    // Lets the UI process messages, because this method runs the whole update on
                    // the calling thread.
                    Application.DoEvents();

                    // Without a network, or with IsNoApp set, the images shipped under
                    // Resources\GARRALIAChecker beside the executable are used.
                    if (TestNetworkConnection() == false || m_checkerCommunication.IsNoApp)
                    {
                        string runtimeCheckerSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources\\GARRALIAChecker");
                        ChangeStatusProgressBar("Check for a new firmware version");
                        success = UpdateFirmwareFile(runtimeCheckerSource, success, m_forceUpdate);
                    }
                    else
                    {
                        // A failed extranet response becomes an exception, which the catch block
                        // turns into a false result.
                        if (extranetResponse.status != ExtranetResponse.Status.SUCCESS)
                            throw new Exception(extranetResponse.message);

                        // A forced update makes a new device request that carries the environment.
                        // Otherwise the first object of the earlier response is used.
                        if (m_forceUpdate)
                        {
                            updateResponse = extranetClient.CreateDeviceUpdateRequest(m_deviceInfo, m_environment, m_forceUpdate);
                        }
                        else
                        {
                            updateResponse = (UpdateRequestResponse)extranetResponse.objects[0];
                        }

                        // An empty image list means the firmware is up to date, and success stays
                        // true.
                        if (updateResponse.updateImages.Count != 0)
                        {
                            ChangeStatusProgressBar("Check for a new firmware version");
                            string updateImageLocalPath = Helpers.General.GetCheckerUpdateFolder();
                            // A hidden device control is created only to use its OnlineMode
                            // downloader. If its first panel control is not an OnlineMode, nothing
                            // is flashed and success stays true.
                            GARRALIADeviceUserControl su = new GARRALIADeviceUserControl(Enums.SoftwareCode.DynamicUpdate, true);
                            if (su.UpdatePanel.Controls[0] is OnlineMode)
                            {
                                OnlineMode on = (OnlineMode)su.UpdatePanel.Controls[0];
                                // Keeps the download from showing message boxes.
                                on.ShowMessageBoxes = false;
                                if (on.DownloadUpdateImages(updateResponse, updateImageLocalPath))
                                {
                                    // Only the first image is flashed, from the file it was
                                    // downloaded to.
                                    string updateImageFileName = updateResponse.updateImages[0].fileName;
                                    updateImageLocalPath = Path.Combine(updateImageLocalPath, updateImageFileName);
                                    success = UpdateFirmwareFileFromExtranet(updateImageLocalPath, success, m_forceUpdate);
                                }
                                else
                                {
                                    // A failed download ends the run with false without flashing.
                                    success = false;
                                }
                            }
                            su.Dispose();
                        }
                        else
                        {
                            ChangeStatusProgressBar("Firmware is up to date");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
                // Any exception makes the run report failure.
                success = false;
            }
            finally
            {
                if (online != null)
                    online.EnableControls(true);
                // Cleared on every exit path, so polling resumes.
                m_waitUpdateFinish = false;
            }
            // Progress 0 hides the progress bar and blanks the status.
            ChangeStatusProgressBar("", 0);
            return success;
        }

        /// <summary>
        /// Method to display the firmware update.
        /// </summary>
        /// <param name="updateImageLocalPath">Local path for the firmware.</param>
        /// <param name="success">Success flag.</param>
        /// <param name="forceUpdate">Force update flag.</param>
        /// <returns></returns>
        private bool UpdateFirmwareFile(string updateImageLocalPath, bool success, bool forceUpdate)
        {
            try
            {
                string patternToMatch = "checker-";

                // Searches only the top folder for checker-*.bin. A missing folder throws, and the
                // caught exception returns success unchanged.
                string[] imageFilesNamesPaths = Directory.GetFiles(updateImageLocalPath, patternToMatch + "*.bin");

                if (imageFilesNamesPaths != null)
                {
                    if (imageFilesNamesPaths.Length != 0)
                    {
                        int nIndex = 0;
                        int prefixIndex = 0;
                        Match match;

                        // The path with the highest x.y.z version in its name is picked as the
                        // newest, e.g. "checker-1.2.10.bin" over "checker-1.2.9.bin".
                        for (int i = 1; i < imageFilesNamesPaths.Length; i++)
                        {
                            // Each file name must contain an x.y.z version. Otherwise the Version
                            // constructor throws and the method returns success unchanged without
                            // flashing.
                            if (new Version(Regex.Match(Path.GetFileName(imageFilesNamesPaths[i]), @"\d+\.\d+\.\d+").Value) > new Version(Regex.Match(Path.GetFileName(imageFilesNamesPaths[nIndex]), @"\d+\.\d+\.\d+").Value))
                                nIndex = i;
                        }
                        // The version is taken after the last "\checker-", so digits in the folder
                        // path are ignored. For example, "C:\A1.2.3\checker-1.4.0.bin" gives
                        // "1.4.0".
                        prefixIndex = imageFilesNamesPaths[nIndex].LastIndexOf("\\" + patternToMatch);
                        match = Regex.Match(imageFilesNamesPaths[nIndex].Substring(prefixIndex), @"\d+\.\d+\.\d+");

                        // CheckVersion decides whether to flash. When it says no,
                        // UpdateFirmwareInDevice returns success unchanged.
                        success = UpdateFirmwareInDevice(CheckVersion(match.Value, m_firmware, forceUpdate), success, imageFilesNamesPaths[nIndex]);
                    }
                }
            }
            catch (Exception msg)
            {
            }
            return success;
        }

        /// <summary>
        /// Method to display the firmware update from the external communication.
        /// </summary>
        /// <param name="updateImageLocalPath">Local path for the firmware.</param>
        /// <param name="success">Success flag.</param>
        /// <param name="forceUpdate">Force update flag.</param>
        /// <returns></returns>
        private bool UpdateFirmwareFileFromExtranet(string updateImageLocalPath, bool success, bool forceUpdate)
        {
            try
            {
                string patternToMatch = "checker-";

                // An empty path returns success unchanged.
                if (updateImageLocalPath != string.Empty)
                {
                    // Uses the same slice after the last "\checker-" as the local search, so the
                    // path must contain that prefix.
                    int nIndex = updateImageLocalPath.LastIndexOf("\\" + patternToMatch);
                    Match match = Regex.Match(updateImageLocalPath.Substring(nIndex), @"\d+\.\d+\.\d+");

                    success = UpdateFirmwareInDevice(CheckVersion(match.Value, m_firmware, forceUpdate), success, updateImageLocalPath);
                }
            }
            catch (Exception msg)
            {
            }
            return success;
        }

        /// <summary>
        /// Method to check the version.
        /// </summary>
        /// <param name="strVersion">The version to check.</param>
        /// <param name="currVersion">The current version.</param>
        /// <param name="forceUpdate">Force update flag.</param>
        /// <returns>True if the version needs to be updated, false if not.</returns>
        private bool CheckVersion(string strVersion, string currVersion, bool forceUpdate)
        {
            bool updateAvailable = false;
            try
            {
                // An empty image version yields false, even when the update is forced.
                if ((strVersion.Length > 0))
                {
                    try
                    {
                        // The versions are compared part by part, e.g. "3.2.0" is newer than
                        // "3.1.450"; a device version that is no dotted version, such as "0", is
                        // older than any image.
                        Version checkerVersion = new Version(strVersion);
                        Version deviceVersion;
                        Version.TryParse(currVersion, out deviceVersion);
                        // Versions that are equal do not trigger an update. For example, "3.1.450"
                        // against "3.1.450" compares as 0 and gives false unless forceUpdate is
                        // set.
                        updateAvailable = (forceUpdate == true || checkerVersion.CompareTo(deviceVersion) > 0) ? true : false;
                    }
                    catch (System.OverflowException)
                    {
                        Console.WriteLine("The value is outside the range of the Int32 type.");
                        updateAvailable = false;
                    }
                    catch (FormatException exception)
                    {
                        Console.WriteLine(exception.Message);
                        updateAvailable = false;
                    }
                }
            }
            catch (Exception msg)
            {
            }
            return updateAvailable;
        }

        /// <summary>
        /// Method to update the firmware in the device.
        /// </summary>
        /// <param name="updateAvailable">Flag to know if an update is available.</param>
        /// <param name="success">Success flag.</param>
        /// <param name="fileName">The file name to send.</param>
        /// <returns></returns>
        private bool UpdateFirmwareInDevice(bool updateAvailable, bool success, string fileName)
        {
            try
            {
                // With no update, success is returned unchanged.
                if (updateAvailable)
                {
                    ChangeStatusProgressBar("New firmware version is available");
                    Application.DoEvents();

                    // The saved port is reopened before flashing.
                    if (OpenCheckerPort(Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue))
                    {
                        if (!m_checkerCommunication.Update(fileName, m_oldFirmware, this, null))
                        {
                            Console.WriteLine("Update failed");
                            Application.DoEvents();
                            success = false;
                            ChangeStatusProgressBar("Update failed");
                        }
                        else
                        {
                            ChangeStatusProgressBar("Firmware updated");
                            Application.DoEvents();
                            ChangeStatusProgressBar("Device waiting...");
                            // Waits 5 s after flashing, while "Device waiting..." is shown, before
                            // the device data is read back.
                            Thread.Sleep(5000);
                            // Reads all stored data. For old firmware it writes the data back with
                            // the old-firmware flag cleared.
                            ReadWriteDataChecker();
                            success = true;
                            m_checkerCommunication.Enable_Debug();
                            Thread.Sleep(200);
                            // Resets the host progress bar to 0–100 with a step of 10 after a
                            // successful update.
                            uc.SetupProgressBar(0, 100, 0);
                            uc._ProgressBar.Step = 10;
                        }
                    }
                    else
                    {
                        // Fails the update when the port cannot be opened, without flashing.
                        success = false;
                        Console.WriteLine("Unable to open Checker COM port, test aborted");
                    }
                }
                else
                {
                    Console.WriteLine("Firmware is up to date");
                }
            }
            catch (Exception msg)
            {
                // Any exception while flashing reports failure.
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Display a status message and update the progress bar.
        /// </summary>
        public void ChangeStatusProgressBar(string msg, int progress = 0)
        {
            try
            {
                // Nothing is shown without an OnlineMode.
                if (online != null)
                {
                    online.p_DelegateUpdateStatus(msg);
                    Application.DoEvents();
                    // A positive progress shows the bar and sets its value, 0 hides the bar, and a
                    // negative value only updates the message.
                    if (progress > 0)
                    {
                        if (uc._ProgressBar.Visible == false)
                        {
                            uc._ProgressBar.Visible = true;
                        }
                        online.p_DelegateUpdateProgressBar(progress);
                        Application.DoEvents();
                    }
                    else if (progress == 0)
                    {
                        uc._ProgressBar.Visible = false;
                        if (msg.Equals("Firmware is up to date") || msg.Equals("Firmware updated"))
                        {
                            // Blocks the calling thread for 1 s after either of these two final
                            // messages.
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Needs an open port that has been identified. CheckerFindPortCom calls this before
        /// reading any data, because those reads take m_oldFirmware.
        /// </summary>
        public void InitOldFirmware()
        {
            string major = m_checkerCommunication.readMajorFirmwareVersion().ToString();
            string minor = m_checkerCommunication.readMinorFirmwareVersion().ToString();
            int fm = m_checkerCommunication.readFirmwareVersion();
            m_firmwareRevision = fm;
            string revision = fm.ToString();
            // Revisions below 480 are reported as 3.1.revision. For example, revision 450 gives
            // "3.1.450" whatever the major and minor numbers read are.
            if (fm < OLD_UPDATE_FIRMWARE_VERSION)
            {
                major = "3";
                minor = "1";
            }
            // The three parts are concatenated, e.g. 3, 1, 450 gives 31450. A failed parse resets
            // the version to 0.
            if (int.TryParse((major + minor + revision), out m_checkerFirmwareVersion))
            {
                // For example, parts 3, 1 and 450 give "3.1.450" here and 31450 as the integer.
                m_firmware = major + "." + minor + "." + revision;
            }
            else
            {
                m_firmware = "0";
                m_checkerFirmwareVersion = 0;
            }

            Thread.Sleep(100);
            // Reset on each call, so a newer device clears a flag left by an older one.
            m_oldFirmware = false;
            // Below build 400, old-firmware mode is set; later reads and writes take this flag.
            if (fm < OLD_FIRMWARE_VERSION)
            {
                m_oldFirmware = true;
            }
        }

        /// <summary>
        /// Get all information about the device.
        /// </summary>
        private void InitDeviceInfo()
        {
            // Without an open port, m_deviceInfo stays as it was.
            if (m_checkerCommunication.IsOpen())
            {
                Int64 s_EquipmentNumber = 0;
                int s_PcbNumber = 0;
                int s_batchNumber = 0;
                int s_batchMonth = 0;
                int s_batchYear = 0;
                int calibDay = 0;
                int calibMonth = 0;
                int calibYear = 0;
                byte deviceType = 0;

                // The reads use the current old-firmware flag. Of the values read, the batch year
                // and the calibration date are not copied into the device info.
                m_checkerCommunication.ReadAllData(ref s_EquipmentNumber, ref s_PcbNumber, ref s_batchNumber, ref s_batchYear, ref s_batchMonth, ref deviceType, ref calibYear, ref calibMonth, ref calibDay, m_oldFirmware);

                Thread.Sleep(100);

                // A new object replaces the old one. UpdateFirmware sets its firmwareVersionNo
                // afterwards.
                m_deviceInfo = new GARRALIADeviceInfo();
                // The serial ID comes from the last successful CheckerFindPortCom.
                m_deviceInfo.p_PcbSerialId = _pcbSerialId;
                m_deviceInfo.p_DeviceNr = s_EquipmentNumber;
                m_deviceInfo.p_PcbNr = s_PcbNumber;
                m_deviceInfo.p_BatchNr = s_batchNumber;
                m_deviceInfo.p_BatchMonth = s_batchMonth;
                m_deviceInfo.p_DeviceType = (Enums.DeviceType)deviceType;
            }
        }

        /// <summary>
        /// Find the checker.
        /// </summary>
        /// <param name="portName">The port name to find.</param>
        /// <returns></returns>
        public bool CheckerFindPortCom(string portName)
        {
            bool _foundChecker = false;
            try
            {
                Console.WriteLine("Trying to open " + portName);
                Application.DoEvents();
                // Opening the port counts only when the name reported by RS232 matches the
                // requested name.
                if (OpenCheckerPort(portName))
                {
                    if (_foundChecker == false)
                    {
                        // Pauses after opening the port and again before identifying the device.
                        Thread.Sleep(500);
                        Console.WriteLine("Port " + portName + " opened");
                        Application.DoEvents();
                        try
                        {
                            // try to Identify the Sensor, it's kind of a ping method
                            string serialID = string.Empty;
                            Thread.Sleep(200);
                            // On success, the port name becomes the saved setting in memory. Only
                            // SaveUserSettings writes it to disk.
                            if (m_checkerCommunication.IdentifySensor(ref serialID))
                            {
                                Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue = m_checkerCommunication.SerialPortName;
                                m_checkerCommunication.portName = m_checkerCommunication.SerialPortName;
                                _foundChecker = true;
                                // The connection is reported before the firmware and data are
                                // read.
                                CheckConnection(true);
                                Console.WriteLine("GARRALIA Device found");
                                // Must run before the reads below, because they take
                                // m_oldFirmware.
                                InitOldFirmware();
                                _pcbSerialId = serialID;
                                m_serialID = serialID;
                                Int64 equipNumber = m_checkerCommunication.ReadEquipmentNumber(m_oldFirmware);
                                byte deviceType = m_checkerCommunication.ReadDeviceType(m_oldFirmware);
                                m_deviceInfo = new GARRALIADeviceInfo();
                                m_deviceInfo.p_DeviceNr = equipNumber;
                                m_deviceInfo.p_DeviceType = (Enums.DeviceType)deviceType;
                            }
                            else
                            {
                                // Fires a disconnected callback for each port that fails, so a
                                // full search reports false once per port.
                                CheckConnection(false);
                            }
                        }
                        catch (Exception ed)
                        {
                            // An exception raised after the device has answered still leaves the
                            // result true.
                            MessageBox.Show("Error the GARRALIA Checker data cannot be read." + "\n\n" + ed.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return _foundChecker;
        }

        /// <summary>
        /// Close the checker port.
        /// </summary>
        public void CloseCheckerPort()
        {
            try
            {
                // Closes the port only when it is open. Debug mode is turned off between two 300
                // ms pauses before the port is closed.
                if (m_checkerCommunication.p_PortState == CheckerCommunication.PortState.Opened)
                {
                    Thread.Sleep(300);
                    m_checkerCommunication.Disable_Debug();
                    Thread.Sleep(300);
                    m_checkerCommunication.ClosePort();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Open the Checker port.
        /// </summary>
        /// <param name="portName">The Checker port.</param>
        /// <returns>True if opened, false if not.</returns>
        public bool OpenCheckerPort(string portName)
        {
            bool _foundChecker = false;
            try
            {
                // OpenPort method takes portname in format for example "COM19", this is done in CboPort_SelChange function
                if (m_checkerCommunication.OpenPort(portName, 9600) == 0)
                {                   
                    // No setup is done once the form is closing.
                    if (uc.CloseForm == false)
                    {
                        _foundChecker = true;
                        //Enable debug communication
                        m_checkerCommunication.Enable_Debug();
                        Thread.Sleep(200);
                        m_checkerCommunication.Disable_EXT_EEPROM();
                        Thread.Sleep(200);

                        // The final result needs the RS232 port name to equal the requested name,
                        // for example "COM3" against "COM3".
                        _foundChecker = m_checkerCommunication.PortNameRS232 == portName? true: false;
                    }                    
                }
            }               
            catch (Exception)
            {
            }            
            return _foundChecker;
        }

        /// <summary>
        /// Save the checker port in the user settings file.
        /// </summary>
        public void SaveUserSettings()
        {
            try
            {
                // Stores the port in use and writes the settings to disk. Other methods change the
                // setting only in memory.
                Properties.Settings.Default.Input_CheckerCOMPort_DefaultValue = m_checkerCommunication.portName;
                Properties.Settings.Default.Save();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Check the connection if the device is connected.
        /// </summary>
        private void CheckConnection(bool connected)
        {
            try
            {
                // The flag is set before the host is notified.
                m_checkerConnected = connected;
                // The handler is fetched on each call, so a handler the host changes later is
                // used. A null handler throws, and the exception is caught.
                connectionChecker = uc.CheckerConnected;
                connectionChecker(connected);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Method to update the firmware.
        /// </summary>
        /// <param name="online">OnlineMode class that is used to call GUI methods.</param>
        private void ReadWriteDataChecker(OnlineMode online = null)
        {
            try
            {
                Int64 s_EquipmentNumber = 0;
                int s_PcbNumber = 0;
                int s_batchNumber = 0;
                int s_batchMonth = 0;
                int s_batchYear = 0;
                int calibDay = 0;
                int calibMonth = 0;
                int calibYear = 0;
                byte deviceType = 0;
                // Reads all data with the current old-firmware flag.
                m_checkerCommunication.ReadAllData(ref s_EquipmentNumber, ref s_PcbNumber, ref s_batchNumber, ref s_batchYear, ref s_batchMonth, ref deviceType, ref calibYear, ref calibMonth, ref calibDay, m_oldFirmware);

                // Runs only for old firmware with an application present. The flag is cleared
                // first, so the data is written back with the flag false.
                if (m_oldFirmware && !m_checkerCommunication.IsNoApp)
                {
                    m_oldFirmware = false;
                    //Ecriture des valeurs en Aop1.0
                    m_checkerCommunication.WriteAllData(s_EquipmentNumber, s_PcbNumber, s_batchNumber, s_batchYear, s_batchMonth, deviceType, calibYear, calibMonth, calibDay, m_oldFirmware);
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
