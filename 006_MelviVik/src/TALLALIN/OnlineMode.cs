using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GARRALIA.SharedClasses;
using MelviVik.GARRALIADevice;
using MelviVik.TALLALIN.Synchronisation;
using MelviVik.Business;
using FSM.DotNetSSH;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Linq;
using GARRALIA.SharedClasses.Helpers;
using GARRALIA.SharedClasses.Style;
using System.Net;
using MelviVik.RAPSODY;
using SingletonLogger.Logger;
using System.IO;
using WebserviceInterface;
using MelviVik.Update;
using General = MelviVik.Helpers.General;

namespace MelviVik.TALLALIN
{
    public partial class OnlineMode : UserControl
    {
        /// <summary>
        /// Name given to the thread that UpdateDevice starts for UpdateDeviceThread through
        /// SharedMethods.StartThread.
        /// </summary>
        public const string UPDATE_USB_DEVICE_FIRMWARE_THREAD_NAME = "UpdateFirmwareUSBDevice";
        public const string UPDATE_PORT_COM_DEVICE_FIRMWARE_THREAD_NAME = "UpdateFirmwarePortComDevice";

        /// <summary>
        /// Application folder name used by ForceUpdateFirmwareRAPsodyBox: for the
        /// GARRALIAUploadandApplyUpdateBin software code it is passed to General.GetUpdateFolder,
        /// and for any other code it is appended as a subfolder of the folder
        /// General.GetUpdateFolder(null) returns.
        /// </summary>
        private const string RAPSODYBOX_APPNAME = "SDTRAPsodyBox";

        #region members
        /// <summary>
        /// Host-supplied callbacks for progress, status and completion. They are called from the
        /// worker threads this control starts as well as from the UI thread, so a handler that
        /// touches controls has to marshal to its own thread. UploadAndRunUpdatePackage and
        /// UpdateCheckerDevice invoke some of them without a null check, so those paths need them
        /// assigned.
        /// </summary>
        private DelegateSetupProgressBar m_DelegateSetupProgressBar;
        private DelegateUpdateProgressBar m_DelegateUpdateProgressBar;
        /// <summary>
        /// Set to LocalUpdateHandler by the constructor, which only writes string messages to the
        /// log; assigning p_DelegateUpdateStatus replaces that default, and the host handler then
        /// receives the status lines instead.
        /// </summary>
        public DelegateUpdateStatus m_DelegateUpdateStatus;
        private DelegateThreadFinished m_DelegateThreadFinished;
        private DelegateDeviceRestarted m_DelegateDeviceRestarted;
        /// <summary>
        /// Both are called with false when the update button is clicked and with true in the
        /// finally blocks of the update paths, so the host's force-update checkbox and
        /// software-update control stay locked while an update runs.
        /// </summary>
        public DelegateEnabledForceUpdateCheckBox enabledForceUpdateCheckBoxDelegate;
        public DelegateEnabledUpdateSoftware delegateEnabledUpdateSoftware;
        public DelegateAddDeviceInList m_DelegateAddDeviceInList;

        /// <summary>
        /// Source of the persisted ForceUpdate option. OptionsSetting may be null;
        /// LoadDefaultSettings then falls back to the device user control's ForceUpdateChecked
        /// checkbox.
        /// </summary>
        private MelviVik.SystemConfig.SysConfigBusinessLogic m_ConfigManager = new MelviVik.SystemConfig.SysConfigBusinessLogic();
        /// <summary>
        /// Looks up the localized message and caption keys used by LogMe and the update thread; the
        /// stored texts carry a literal backslash-n sequence, which each caller replaces with a
        /// real newline.
        /// </summary>
        private System.Resources.ResourceManager _ResManager = new System.Resources.ResourceManager(
            "MelviVik.TALLALIN.DeviceStrings", Assembly.GetExecutingAssembly());
        private GARRALIADeviceUserControl mainDeviceUser;
        private DelegateShowModalMessageBox m_DelegateShowModalMessageBox;

        /// <summary>
        /// When true, UpdateDeviceThread disables the USB network device through devcon after it
        /// has asked the device to restart or power off.
        /// </summary>
        private bool m_DisableUsbOnReboot = false;
        private bool m_ShowMessageBoxes = true;
        private bool m_ForceUpdate = false;
        private bool m_ForceUpdateDb = false;
        /// <summary>
        /// Inclusive database version range, consulted only while ForceUpdateDb is false. With min
        /// 2 and max 4, a device database of version 4 forces the update and version 5 does not.
        /// Null turns the database version check off.
        /// </summary>
        private Range m_ForceUpdateDbIfVersionBetween = null;
        /// <summary>
        /// Name of the device database read for the version check; it is appended to
        /// /mnt/media/card/records/ for GARRALIA340 devices and to /home/ for the other families.
        /// </summary>
        private string m_FileNameOfDbToCheckVersionOf = "static.db";
        private bool m_UpdateDb = false;
        private bool m_DbUpdated = false;
        /// <summary>
        /// Device paths whose database has already been downloaded to the backup folder during the
        /// current run. UpdateDeviceThread replaces the list at the start of each run, so
        /// GetDeviceDb reuses the local copy for the confirmation check after the version check but
        /// never carries it into the next update.
        /// </summary>
        private List<string> m_DbCache = new List<string>();
        /// <summary>
        /// One TransferForm shared by the helpers that talk to the device. They queue tasks, run
        /// them with ShowDialog and read p_result, and most call ClearFiles afterwards so the next
        /// helper starts with an empty queue. GetDeviceInfo replaces the instance, so after
        /// UpdateDeviceThread calls it the helpers work on the form GetDeviceInfo created.
        /// </summary>
        private TransferForm tf;
        /// <summary>
        /// Copied from mainDeviceUser.p_Environment before each server request, so a value set
        /// through the Environment property is overwritten on the next update.
        /// </summary>
        private GARRALIA.SharedClasses.Enums.Environment m_Environment;
        /// <summary>
        /// Last exception caught by UpdateDeviceThread, exposed through the read-only Exception
        /// property; it is only ever assigned, so it keeps that exception until a later failure
        /// replaces it.
        /// </summary>
        private Exception m_Exception;
        private bool m_ConfirmDbUpdate = true;
        private bool m_EnableUpdateImageFtpCaching = false;
        /// <summary>
        /// When null or empty, the update thread asks the server for images and downloads them by
        /// FTP; when it holds images, both steps are skipped and each image is uploaded from its
        /// own filePath folder.
        /// </summary>
        private List<UpdateImage> m_OfflineUpdateImages = null;
        /// <summary>
        /// Number of extra FTP attempts per image: DownloadUpdateImages loops retry from 0 up to
        /// this value inclusive, so 3 gives up to four downloads before the update is aborted.
        /// </summary>
        private int m_retries = 3;
        /// <summary>
        /// An empty path tells the update paths to take MainForm.licensePath for the software code
        /// combinations they accept; a non-empty path set by the caller is kept by
        /// UpdateDeviceThread and UploadAndRunUpdatePackage, while UpdateCheckerDevice overwrites
        /// it whenever its combination matches.
        /// </summary>
        private string m_CustomLicenseFilePath = string.Empty;
        /// <summary>
        /// License serial and number handed to ExtranetProxyClient; for devices with the
        /// SDTdynamicUpdate software code both are replaced from LicenseLogic's static values
        /// before each request.
        /// </summary>
        private int m_LicenseSerialNo = 0;
        private long m_LicenseNo = 0;
        private bool m_IgnoreInvalidLicense = false;
        /// <summary>
        /// Running progress value shared by UpdateDeviceThread, DownloadUpdateImages and
        /// UploadUpdateImages. The thread sets fixed marks, the download adds one per image and the
        /// upload adds two; with three images and no skipped database the bar goes 28, 31, then 60,
        /// 66 and 90.
        /// </summary>
        private int m_Progress;
        /// <summary>
        /// True while an update path is running. btn_UpdateDevice_Click ignores clicks while it is
        /// set and the hover handler shows the running-update tooltip from it; the update paths
        /// clear it in their finally blocks.
        /// </summary>
        private bool m_waitUpdateDevice;
        private ToolTip toolTipUpdateDevice;
        /// <summary>
        /// Handshake between UpdateDevice and UpdateDeviceThread: the UI thread pumps messages
        /// while it is true, and the worker clears it when it ends, whether it succeeded or threw.
        /// </summary>
        private bool waitThreadUpdateFinish = false;
        /// <summary>
        /// Address of the device being updated; it is overwritten from the device user control
        /// before each update.
        /// </summary>
        private string ip_address_device = "192.168.200.1";
        /// <summary>
        /// Result flag shared by UpdateDevice, UpdateDeviceThread and DownloadUpdateImages.
        /// DownloadUpdateImages resets it to true and may set it false, so it holds the download
        /// outcome until the thread sets it again after a successful upload; UpdateDevice returns
        /// whatever it holds when the thread ends.
        /// </summary>
        private bool _returnValue = false;
        private Thread updateThread = null;
        /// <summary>
        /// Thread list passed by ref to SharedMethods when threads are started; the host can
        /// replace it through ListThreadsForm.
        /// </summary>
        private List<Thread> m_listThreadsForm;
        /// <summary>
        /// Set only by UploadUpdateImages from the result of GARRALIA340DeviceUpdate for UpdateTool
        /// images, and reset to false at the start of the public UpdateDevice.
        /// </summary>
        private bool m_update340Success = false;
        /// <summary>
        /// Both are set by UploadAndRunUpdatePackage: up-to-date becomes false when the server
        /// returns images to install, and registered becomes false when the box's PCB serial id is
        /// unknown to the server or the response says the PCB ID was missing.
        /// </summary>
        private bool m_deviceIsUpToDate = false;
        private bool m_deviceRegistered = false;
        /// <summary>
        /// Outcome of the last update path, written by UpdateDevice, UploadAndRunUpdatePackage,
        /// UpdateFirmware and UpdateCheckerDevice.
        /// </summary>
        private bool m_updateSuccess;
        #endregion

        public bool p_updateSuccess
        {
            set { m_updateSuccess = value; }
            get { return m_updateSuccess; }
        }

        public bool p_waitUpdateDevice
        {
            set { m_waitUpdateDevice = value; }
            get { return m_waitUpdateDevice; }
        }

        /// <summary>
        /// Write-only alias for CustomLicenseFilePath; both write the same field.
        /// </summary>
        public string p_CustomLicenseFilePath
        {
            set { m_CustomLicenseFilePath = value; }
        }

        /// <summary>
        /// Write-only alias for ForceUpdate; unlike ChangeForceUpdate it leaves ForceUpdateDb and
        /// UpdateDb untouched.
        /// </summary>
        public bool p_ForceUpdate
        {
            set { m_ForceUpdate = value; }
        }

        public bool p_update340Success
        {
            get { return m_update340Success; }
            set { m_update340Success = value; }
        }

        public int p_LicenseSerialNo
        {
            get { return m_LicenseSerialNo; }
            set { m_LicenseSerialNo = value; }
        }

        public long p_LicenseNo
        {
            get { return m_LicenseNo; }
            set { m_LicenseNo = value; }
        }

        /// <summary>
        /// Maps a device path to a file of the same name in the local backup folder; for
        /// /home/static.db the result is the backup folder joined with static.db. Two device files
        /// with the same name in different folders map to the same local file.
        /// </summary>
        private static string GetBackupFullPath(String _fullTargetFilePath)
        {
            return Path.Combine(BusinessLogic.p_BackupFolder, Path.GetFileName(_fullTargetFilePath));
        }

        #region Delegate

        #region get/set methode
        public DelegateSetupProgressBar p_DelegateSetupProgressBar
        {
            get { return m_DelegateSetupProgressBar; }
            set { m_DelegateSetupProgressBar = value; }
        }

        public DelegateUpdateProgressBar p_DelegateUpdateProgressBar
        {
            get { return m_DelegateUpdateProgressBar; }
            set { m_DelegateUpdateProgressBar = value; }
        }

        public DelegateUpdateStatus p_DelegateUpdateStatus
        {
            get { return m_DelegateUpdateStatus; }
            set { m_DelegateUpdateStatus = value; }
        }

        public DelegateThreadFinished p_DelegateThreadFinished
        {
            get { return m_DelegateThreadFinished; }
            set { m_DelegateThreadFinished = value; }
        }

        public DelegateAddDeviceInList p_DelegateAddDeviceInList
        {
            get { return m_DelegateAddDeviceInList; }
            set { m_DelegateAddDeviceInList = value; }
        }

        public DelegateDeviceRestarted p_DelegateDeviceRestarted
        {
            get { return m_DelegateDeviceRestarted; }
            set { m_DelegateDeviceRestarted = value; }
        }
        #endregion
        #endregion Delegate

        #region public parameters

        /// <summary>
        /// When false, LogMe writes only to the status delegate and the log without a dialog, and
        /// new TransferForm instances get the inverted value. UpdateCheckerDevice sets it to false
        /// before a server download and does not set it back.
        /// </summary>
        public bool ShowMessageBoxes
        {
            get
            {
                return m_ShowMessageBoxes;
            }
            set
            {
                m_ShowMessageBoxes = value;
            }
        }

        public bool DisableUsbOnReboot
        {
            get
            {
                return m_DisableUsbOnReboot;
            }
            set
            {
                m_DisableUsbOnReboot = value;
            }
        }

        public GARRALIA.SharedClasses.Enums.Environment Environment
        {
            get
            {
                return m_Environment;
            }
            set
            {
                m_Environment = value;
            }
        }

        public bool ForceUpdate
        {
            get
            {
                return m_ForceUpdate;
            }
            set
            {
                m_ForceUpdate = value;
            }
        }

        /// <summary>
        /// Follows ForceUpdate whenever LoadDefaultSettings or ChangeForceUpdate runs;
        /// UpdateDeviceThread may also set it from the database version check, and it is ORed into
        /// the force flag of the server request.
        /// </summary>
        public bool ForceUpdateDb
        {
            get
            {
                return m_ForceUpdateDb;
            }
            set
            {
                m_ForceUpdateDb = value;
            }
        }

        public Range ForceUpdateDbIfVersionBetween
        {
            get
            {
                return m_ForceUpdateDbIfVersionBetween;
            }
            set
            {
                m_ForceUpdateDbIfVersionBetween = value;
            }
        }

        public string FileNameOfDbToCheckVersionOf
        {
            get
            {
                return m_FileNameOfDbToCheckVersionOf;
            }
            set
            {
                m_FileNameOfDbToCheckVersionOf = value;
            }
        }

        public Exception Exception
        {
            get { return m_Exception; }
        }

        /// <summary>
        /// Gates database images: while it is false DownloadUpdateImages skips them,
        /// UploadUpdateImages does not upload them, and no confirmation dialog is shown.
        /// </summary>
        public bool UpdateDb
        {
            get
            {
                return m_UpdateDb;
            }
            set
            {
                m_UpdateDb = value;
            }
        }

        /// <summary>
        /// Set to true once a Database image has been uploaded; the update paths never set it back,
        /// so after several runs it tells whether any of them updated a database.
        /// </summary>
        public bool DbUpdated
        {
            get
            {
                return m_DbUpdated;
            }
            set
            {
                m_DbUpdated = value;
            }
        }

        /// <summary>
        /// When true and UpdateDb is set, an update that contains a database image asks the user
        /// for confirmation before anything is downloaded.
        /// </summary>
        public bool ConfirmDbUpdate
        {
            get
            {
                return m_ConfirmDbUpdate;
            }
            set
            {
                m_ConfirmDbUpdate = value;
            }
        }

        /// <summary>
        /// When true, an image whose target file already exists in the local work folder is taken
        /// from disk instead of FTP; the check looks only at the file's presence, not at its
        /// version.
        /// </summary>
        public bool EnableUpdateImageFtpCaching
        {
            get
            {
                return m_EnableUpdateImageFtpCaching;
            }
            set
            {
                m_EnableUpdateImageFtpCaching = value;
            }
        }

        public List<UpdateImage> OfflineUpdateImages
        {
            get
            {
                return m_OfflineUpdateImages;
            }
            set
            {
                m_OfflineUpdateImages = value;
            }
        }

        public string CustomLicenseFilePath
        {
            get
            {
                return m_CustomLicenseFilePath;
            }
            set
            {
                m_CustomLicenseFilePath = value;
            }
        }

        public bool IgnoreInvalidLicense
        {
            get
            {
                return m_IgnoreInvalidLicense;
            }
            set
            {
                m_IgnoreInvalidLicense = value;
            }
        }

        /// <summary>
        /// Reports the designer button's Visible property; nothing in this control changes it.
        /// </summary>
        public bool UpdateDeviceVisible
        {
            get { return btn_UpdateDevice.Visible; }
        }

        public List<Thread> ListThreadsForm
        {
            get { return m_listThreadsForm; }
            set { m_listThreadsForm = value; }
        }

        public bool p_deviceIsUpToDate
        {
            set { m_deviceIsUpToDate = value; }
            get { return m_deviceIsUpToDate; }
        }

        public bool p_deviceRegistered
        {
            set { m_deviceRegistered = value; }
            get { return m_deviceRegistered; }
        }
        public DelegateShowModalMessageBox p_DelegateShowModalMessageBox
        {
            get { return m_DelegateShowModalMessageBox; }
            set { m_DelegateShowModalMessageBox = value; }
        }
        #endregion public parameters

        /// <summary>
        /// Constructor the update paths rely on: the parameterless one leaves mainDeviceUser null,
        /// and each update path dereferences it. The device counts as up to date until an update
        /// finds images to install.
        /// </summary>
        public OnlineMode(GARRALIADeviceUserControl userControlAllDevice) : this()
        {
            mainDeviceUser = userControlAllDevice;

            btn_UpdateDevice.MouseHover += new EventHandler(btn_UpdateDevice_MouseHover);

            p_deviceIsUpToDate = true;
        }

        /// <summary>
        /// Creates the backup and update folders up front, since DownloadDeviceDb,
        /// DownloadUpdateImages and UploadUpdateImages build paths inside them, and makes
        /// LocalUpdateHandler the default status handler.
        /// </summary>
        public OnlineMode()
        {
            InitializeComponent();

            m_listThreadsForm = new List<Thread>();

            toolTipUpdateDevice = new ToolTip();

            // At construction no worker thread exists yet, so this runs directly: it enables the
            // update button and sets the default cursor.
            EnableControls(enable: true);

            p_DelegateUpdateStatus = LocalUpdateHandler;

            if (!Directory.Exists(BusinessLogic.p_BackupFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_BackupFolder);
            }

            if (!Directory.Exists(BusinessLogic.p_UpdateFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_UpdateFolder);
            }

            if (!Directory.Exists(BusinessLogic.p_LoggerFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_LoggerFolder);
            }

        }

        /// <summary>
        /// Reads the persisted ForceUpdate option. A null OptionsSetting gives false here, unlike
        /// LoadDefaultSettings; the device user control's checkbox is consulted only when reading
        /// the setting throws NullReferenceException.
        /// </summary>
        public bool ForceUpdateChecked()
        {
            bool _forceUpdate = false;

            try
            {
                if (m_ConfigManager.OptionsSetting != null)
                {
                    _forceUpdate = m_ConfigManager.OptionsSetting.ForceUpdate;
                }
            }
            catch (NullReferenceException)
            {
                _forceUpdate = mainDeviceUser.ForceUpdateChecked;
            }

            return _forceUpdate;
        }

        /// <summary>
        /// Restyles the control to match the device user control: height 40 with zero margin, a
        /// white background and flat buttons with the shared orange hover colour, in the font the
        /// caller supplies.
        /// </summary>
        public void ModifyButtonsWithStyleOfGARRALIADeviceUserControl(Font font)
        {
            /* Resize this usercontrol*/
            Size = new System.Drawing.Size(Size.Width, 40);
            Margin = new System.Windows.Forms.Padding(0);
            /* End Resize this usercontrol*/

            BackColor = System.Drawing.Color.White;

            /* Modify button updateDevice*/
            btn_UpdateDevice.FlatStyle = FlatStyle.Flat;
            btn_UpdateDevice.FlatAppearance.MouseOverBackColor = Colors.ORANGE_GENERAL;
            btn_UpdateDevice.BackColor = Colors.BLUE_LIGHT_GENERAL;
            btn_UpdateDevice.ForeColor = System.Drawing.Color.White;
            btn_UpdateDevice.Font = font;
            /* End Modify button updateDevice*/

            btn_WebserviceKey.FlatStyle = FlatStyle.Flat;
            btn_WebserviceKey.FlatAppearance.MouseOverBackColor = Colors.ORANGE_GENERAL;
            btn_WebserviceKey.BackColor = Colors.BLUE_DARK_GENERAL;
            btn_WebserviceKey.ForeColor = System.Drawing.Color.White;
            btn_WebserviceKey.Font = font;
        }

        /// <summary>
        /// Resolves the force-update flag for a click. Outside the SDTdynamicUpdate software the
        /// ForceUpdate option is written back as false in OptionsSetting; with no OptionsSetting
        /// the device user control's checkbox decides. ForceUpdateDb and UpdateDb then copy the
        /// result, so forcing an update also enables the database update, and an unforced one turns
        /// database images off.
        /// </summary>
        private void LoadDefaultSettings()
        {
            if (m_ConfigManager.OptionsSetting != null)
            {
                m_ConfigManager.OptionsSetting.ForceUpdate = MainForm.SOFTWARECODE == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate ? m_ConfigManager.OptionsSetting.ForceUpdate : false;
                m_ForceUpdate = m_ConfigManager.OptionsSetting.ForceUpdate;
            }
            else
            {
                m_ForceUpdate = mainDeviceUser.ForceUpdateChecked;
            }

            ForceUpdateDb = m_ForceUpdate;
            UpdateDb = m_ForceUpdate;
        }

        /// <summary>
        /// Dispatches the update by the connected device family after fetching that family's
        /// address. Checker and RAPsodyBox updates run on worker threads and this method returns at
        /// once, while the other families are updated through UpdateDevice, which returns only when
        /// its update thread has ended.
        /// </summary>
        private void MainDeviceUserUpdate()
        {
            #region getIp Adresse
            ip_address_device = GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(mainDeviceUser.CurrentConnectedDeviceFamily);
            #endregion

            // Lets pending paint messages through before the device user control's controls change
            // state.
            System.Windows.Forms.Application.DoEvents();

            mainDeviceUser.EnableRadioBtnCustom(false);

            mainDeviceUser.DeviceUpdated = mainDeviceUser.CurrentConnectedDeviceFamily;

            mainDeviceUser.DisplayPnlBottom(true);
            // Range 0 to 100 starting at 0; the update paths report percentages in that range.
            mainDeviceUser.SetupProgressBar(0, 100, 0);

            if (mainDeviceUser.CurrentConnectedDeviceFamily == GARRALIA.SharedClasses.Enums.DeviceFamilyType.Checker)
            {
                mainDeviceUser.SetForceUpdateChecker(ForceUpdateChecked());

                // The thread receives the force flag as its parameter; ForceUpdateChecked is
                // evaluated again here rather than reused from the line above.
                SharedMethods.StartParameterizedThread(UpdateCheckerDevice, ForceUpdateChecked(), ref m_listThreadsForm);
            }
            else if (mainDeviceUser.CurrentConnectedDeviceFamily == GARRALIA.SharedClasses.Enums.DeviceFamilyType.RAPsodyBox)
            {
                // The empty parameter array makes UploadAndRunUpdatePackage fail to read element
                // 0, so it falls back to null device info and reads the information from the box
                // over SSH.
                SharedMethods.StartParameterizedThread(UploadAndRunUpdatePackage, new object[0], "actionsThread");
            }
            else
            {
                // Blocks this UI call inside UpdateDevice's message loop until the update thread
                // finishes.
                UpdateDevice(mainDeviceUser.p_versionApp);
                if (mainDeviceUser.CurrentConnectedDeviceFamily == GARRALIA.SharedClasses.Enums.DeviceFamilyType.TALLALIN)
                {
                    // Drops the shared TransferForm after a TALLALIN update; TestFlash creates a
                    // new one when it finds tf null.
                    tf = null;
                }
            }
        }

        /// <summary>
        /// Marshals itself to the UI thread with a synchronous Invoke when called from a worker, so
        /// the calling worker waits until the button and cursor have changed. Only the update
        /// button is toggled; the webservice key button keeps its state.
        /// </summary>
        public void EnableControls(bool enable)
        {
            if (!InvokeRequired)
            {
                btn_UpdateDevice.Enabled = enable;

                if (enable)
                    Cursor.Current = Cursors.Default;
                else
                    Cursor.Current = Cursors.WaitCursor;

                Refresh();
            }
            else
            {
                Invoke(new MethodInvoker(delegate { EnableControls(enable); }));
            }
        }

        /// <summary>
        /// Entry point for a network device update. With the Unknown family the address comes from
        /// the device user control after validating it, and "?" marks an invalid address; with a
        /// known family that family is selected and its default address used. The work is delegated
        /// to the private overload, which blocks until the update thread ends and returns its
        /// result.
        /// </summary>
        public bool UpdateDevice(int appVersion, GARRALIA.SharedClasses.Enums.DeviceFamilyType deviceFamilyType = GARRALIA.SharedClasses.Enums.DeviceFamilyType.Unknown)
        {
            p_waitUpdateDevice = true;
            mainDeviceUser.p_versionApp = appVersion;
            m_update340Success = false;
            _returnValue = false;

            if (deviceFamilyType == GARRALIA.SharedClasses.Enums.DeviceFamilyType.Unknown)
            {
                mainDeviceUser.ValidateIPAddress(true);
                if (mainDeviceUser.IpAddress == "?")
                {
                    // The Update button and the address are given back, so a corrected address can be updated.
                    p_waitUpdateDevice = false;
                    EnableControls(true);
                    mainDeviceUser.EnableRadioBtnCustom(true);
                    enabledForceUpdateCheckBoxDelegate?.Invoke(true);
                    delegateEnabledUpdateSoftware?.Invoke(true);
                    return false;
                }
                ip_address_device = mainDeviceUser.IpAddress;
            }
            else
            {
                // Switches the device user control to the requested family first, so
                // CurrentConnectedDeviceFamily on the next line already returns it.
                mainDeviceUser.SetCurrentDeviceSelected(deviceFamilyType);
                ip_address_device = GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(mainDeviceUser.CurrentConnectedDeviceFamily);
            }
            return UpdateDevice(false, appVersion);
        }

        /// <summary>
        /// Runs UpdateDeviceThread and waits for it by pumping the UI message loop, so the caller
        /// blocks while the window stays responsive. Any exception here is swallowed; the finally
        /// block clears the busy flag and re-enables the button in each case, and the result is
        /// read from _returnValue as the thread left it.
        /// </summary>
        private bool UpdateDevice(bool debugLoop, int appVersion)
        {
            try
            {
                mainDeviceUser.p_versionApp = appVersion;
                // Set before the thread starts: if the thread were started first it could finish
                // and clear the flag before this line, and the loop below would then never end.
                waitThreadUpdateFinish = true;
                updateThread = SharedMethods
                    .StartThread(UpdateDeviceThread, true, ref m_listThreadsForm, UPDATE_USB_DEVICE_FIRMWARE_THREAD_NAME)
                ;
                // The thread is also passed to the device user control's thread list.
                mainDeviceUser.AddElementInListThreadsForm(updateThread);

                while (waitThreadUpdateFinish)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                // Runs on the UI thread after the worker ends: gives the radio buttons back and
                // hides the progress bar that the worker showed.
                mainDeviceUser.EnableRadioBtnCustom(true);
                mainDeviceUser.ModifyVisibleProgressBar(false);
                mainDeviceUser.ModifyTextLabelUpdateStatus();
            }
            catch (Exception)
            {
            }
            finally
            {
                p_waitUpdateDevice = false;
                EnableControls(true);
            }
            // Publishes the thread's result; an exception inside this method leaves _returnValue
            // as the thread left it.
            p_updateSuccess = _returnValue;
            return _returnValue;
        }

        /// <summary>
        /// Worker body of a network device update. It reads the device info, may decide from the
        /// device database version that the database must be forced, gets the image list, asks for
        /// confirmation when a database would be replaced, downloads and uploads the images, and
        /// then starts the firmware, restarts or powers off the device. Failures surface as
        /// exceptions caught at the end, and the finally block releases UpdateDevice's wait loop by
        /// clearing waitThreadUpdateFinish.
        /// </summary>
        private void UpdateDeviceThread()
        {
            try
            {
                _returnValue = false;

                mainDeviceUser.ModifyVisibleProgressBar(true);

                EnableControls(false);

                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        Refresh();
                    }));
                }
                else
                {
                    Refresh();
                }
                // Progress restarts at 0 for each run; the assignment inside the call also resets
                // the shared m_Progress counter that the download and upload steps advance.
                m_DelegateUpdateProgressBar?.Invoke(m_Progress = 0);
                // A fresh cache per run, so a database downloaded in an earlier run is fetched
                // again rather than read from an old backup file.
                m_DbCache = new List<string>();
                // The second argument is the inverse of ShowMessageBoxes, and the device user
                // control's three transfer callbacks receive the SCP progress.
                tf = new TransferForm(ip_address_device, !m_ShowMessageBoxes,
                    mainDeviceUser.sshCp_OnTransferStart,
                    mainDeviceUser.sshCp_OnTransferProgress,
                    mainDeviceUser.sshCp_OnTransferEnd);
                // Delegate.Combine appends the device user control's UpdateStatus to whatever
                // status handler the form already has, so both receive transfer messages; if the
                // form had none, Combine returns the new delegate alone.
                tf.p_DelegateUpdateStatus = (DelegateUpdateStatus)Delegate.Combine(tf.p_DelegateUpdateStatus, new DelegateUpdateStatus(mainDeviceUser.UpdateStatus));

                bool licIsCorrect = false;

                if (MainForm.SOFTWARECODE == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)
                {
                    m_DelegateUpdateStatus?.Invoke("Checking DynamicUpdate software license.");
                    m_DelegateUpdateProgressBar?.Invoke(m_Progress = 5);
                    MelviVik.License.LicenseLogic licenseLogic = new License.LicenseLogic(m_CustomLicenseFilePath, GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate);
                    // Equivalent to IgnoreInvalidLicense OR an active license: when the license is
                    // ignored the check is skipped by short-circuit, and when it is not,
                    // CheckActiveLicence decides.
                    licIsCorrect = (!m_IgnoreInvalidLicense && licenseLogic.CheckActiveLicence()) || m_IgnoreInvalidLicense;

                    if (!licIsCorrect)
                    {
                        m_DelegateUpdateStatus?.Invoke("No valid DynamicUpdate software license! Device will not be updated.");
                    }
                }

                // Proceeds in each case but one: both this software and the device's software code
                // are SDTdynamicUpdate and the license check above failed. A GARRALIA12x device
                // updated from SDTdynamicUpdate, for example, skips the license test and
                // continues; a skipped update leaves _returnValue false.
                if ((MainForm.SOFTWARECODE == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && licIsCorrect) == true || MainForm.SOFTWARECODE != GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate || mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)
                {
                    // Password for the connected family; GetDeviceInfo throws on a failed
                    // transfer, which ends the update through the catch blocks below.
                    string devicePwd = GARRALIA.SharedClasses.Helpers.Utils.GetDevicePwd(mainDeviceUser.CurrentConnectedDeviceFamily);

                    GARRALIA.SharedClasses.GARRALIADeviceInfo deviceInfo = GetDeviceInfo(ip_address_device, devicePwd, true);

                    /*
                     * Test if database has to be updated
                     */
                    Boolean deviceIsDbOld;

                    // The version test runs only when the database is not already forced and a
                    // range is configured.
                    if (ForceUpdateDb == false && ForceUpdateDbIfVersionBetween != null)
                    //...if it is configured
                    {
                        m_DelegateUpdateStatus?.Invoke("Checking version of current database (" + m_FileNameOfDbToCheckVersionOf + ").");
                        m_DelegateUpdateProgressBar?.Invoke(m_Progress = 10);
                        string devicePath = (mainDeviceUser.CurrentConnectedDeviceFamily == GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA340 ? @"/mnt/media/card/records/" : @"/home/") + m_FileNameOfDbToCheckVersionOf;
                        // Empty means the file is missing on the device or its download failed;
                        // both lead to a forced database update below.
                        string result = GetDeviceDb(devicePath);
                        if (result != string.Empty)
                        {
                            // GARRALIA2xxDAL opens the downloaded local copy and is disposed
                            // before the image list is requested.
                            using (GARRALIA2xxDAL.GARRALIA2xxDAL dbIntern = new GARRALIA2xxDAL.GARRALIA2xxDAL(result))
                            {
                                int databaseVersion = 0;
                                try
                                {
                                    //determine database version
                                    databaseVersion = dbIntern.GetGarraliaDatabaseVersion();
                                    //set force update for db if version is between configured min and max range
                                    ForceUpdateDb = databaseVersion >= ForceUpdateDbIfVersionBetween.min && !(databaseVersion > ForceUpdateDbIfVersionBetween.max);

                                    if (ForceUpdateDb)
                                    {
                                        m_DelegateUpdateStatus?.Invoke("Old SD/DD database detected (version " + databaseVersion.ToString() + "). Forcing device update.");
                                    }
                                    else
                                    {
                                        m_DelegateUpdateStatus?.Invoke("SD/DD database verified (version " + databaseVersion.ToString() + "). No forced device update needed.");
                                    }
                                }
                                catch (Exception)
                                {
                                    /*if the database version is not provided by
                                     * the device application and the database may exist, we default to forced db update
                                     */
                                    ForceUpdateDb = true;
                                    m_DelegateUpdateStatus?.Invoke("Database version could not be determined. Forcing device update.");
                                }
                            }
                        }
                        else
                        {
                            ForceUpdateDb = true;
                            m_DelegateUpdateStatus?.Invoke("Database was not found. Forcing device update.");
                        }
                    }

                    // Stays null for offline updates; the download step that would need it is
                    // skipped in that case.
                    UpdateRequestResponse update = null;

                    m_DelegateUpdateProgressBar?.Invoke(m_Progress = 20);

                    List<UpdateImage> updateImages;

                    // deviceIsDbOld serves as the offline flag: false for images from the server,
                    // true for OfflineUpdateImages, and it decides below whether images are
                    // downloaded and where UploadUpdateImages reads them from.
                    if (OfflineUpdateImages == null || OfflineUpdateImages.Count == 0)
                    {
                        deviceIsDbOld = false;
                        m_DelegateUpdateStatus?.Invoke("Trying to access update server.");

                        // The license path is filled only when the caller left it empty and the
                        // software combination qualifies: both codes SDTdynamicUpdate, or a device
                        // code that is neither SDTdynamicUpdate nor GARRALIA12x.
                        if (m_CustomLicenseFilePath == string.Empty)
                        {
                            if ((MainForm.SOFTWARECODE == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate) || (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x))
                            {
                                m_CustomLicenseFilePath = MainForm.licensePath == null ? string.Empty : MainForm.licensePath;
                            }
                        }

                        if (mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)
                        {
                            p_LicenseNo = MelviVik.License.LicenseLogic.p_UpdateLicenceNumber;
                            p_LicenseSerialNo = MelviVik.License.LicenseLogic.p_Serial;
                        }

                        // Built for each request with the license serial and number current at
                        // this point.
                        ExtranetProxyClient extranetProxyclient = new ExtranetProxyClient(string.Empty, string.Empty, m_LicenseSerialNo, m_LicenseNo);

                        m_Environment = mainDeviceUser.p_Environment;

                        // The force flag sent to the server is true when either the update or the
                        // database is forced, so the database version check above can force the
                        // whole request.
                        update = extranetProxyclient.CreateDeviceUpdateRequest(deviceInfo, m_Environment, m_ForceUpdate || m_ForceUpdateDb, mainDeviceUser.p_softwareCode, mainDeviceUser.p_versionApp);

                        updateImages = update.updateImages;

                        m_DelegateUpdateStatus?.Invoke(update.friendlyMessage);
                    }
                    else
                    {
                        deviceIsDbOld = true;
                        updateImages = OfflineUpdateImages;
                    }

                    m_DelegateUpdateProgressBar?.Invoke(m_Progress = 25);

                    // With no images nothing is installed and _returnValue stays false, so
                    // UpdateDevice also reports false when the server had nothing to send.
                    if (updateImages.Count > 0)
                    {
                        bool doUpdate = true;

                        // The dialog appears only when database updates are enabled, confirmation
                        // is wanted and at least one image is a database; otherwise doUpdate stays
                        // true.
                        if (UpdateDb && ConfirmDbUpdate && updateImages.Exists(m => m.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.Database))
                        {
                            string msgText = _ResManager.GetString("z_msgUpdateDeviceDb", System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n";

                            //do measurements exist..
                            bool deviceMeasurementsAvailable = true;
                            // deviceMeasurementsAvailable starts true and turns false as soon as
                            // one device database contains measurements; later database images are
                            // then not examined, and false adds the warning that measurements will
                            // be lost.
                            foreach (UpdateImage updateImage in updateImages.Where(m => m.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.Database))
                            {
                                if (deviceMeasurementsAvailable)
                                {
                                    // Reuses the backup copy when the version check above already
                                    // downloaded the same path.
                                    string result = GetDeviceDb(updateImage.fullTargetFilePath);
                                    if (result != string.Empty)
                                    {
                                        using (GARRALIA2xxDAL.GARRALIA2xxDAL dbIntern = new GARRALIA2xxDAL.GARRALIA2xxDAL(result))
                                        {
                                            deviceMeasurementsAvailable = !dbIntern.ContainsMeasurements();
                                        }
                                    }
                                }
                            }

                            if (!deviceMeasurementsAvailable)
                            {
                                msgText += _ResManager.GetString("z_msgWarningLoseMeasurements", System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n";
                            }

                            msgText += "\n" + _ResManager.GetString("z_msgContinueUpdate", System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n");
                            string msgCaption = _ResManager.GetString("z_capUpdateDeviceDb", System.Globalization.CultureInfo.CurrentUICulture);

                            // Shown from the worker thread; only Yes continues, and No only logs a
                            // warning.
                            doUpdate = MessageBox.Show(msgText, msgCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
                        }

                        if (doUpdate == false)
                        {
                            LogMe("Device update skipped.", Log.Level.Warning);
                        }
                        else
                        {
                            m_DelegateUpdateProgressBar?.Invoke(m_Progress = 28);
                            // For offline images the download is skipped by short-circuit, which
                            // matters because update is null in that case. A false download result
                            // ends the run; the download step reports its own error.
                            if (deviceIsDbOld || DownloadUpdateImages(update))
                            {
                                m_DelegateUpdateProgressBar?.Invoke(m_Progress = 60);

                                // UploadUpdateImages reports failures by throwing rather than
                                // returning false, so a failed upload goes to the catch block
                                // below and is shown through LogMe.
                                if (UploadUpdateImages(updateImages, deviceIsDbOld))
                                {
                                    m_DelegateUpdateProgressBar?.Invoke(m_Progress = 90);
                                    _returnValue = true;

                                    // Images that need the device to restart or power off: FPGA
                                    // firmware, kernel, exec program and Uboot. The query is
                                    // deferred and evaluated again by each Count and Any call
                                    // below.
                                    var execGarralia270Image = updateImages.Where(updateImage => updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.FirmwareFpga || updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.Kernel || updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.ExecProgram || updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.Uboot);

                                    // GT340 devices are not restarted here; any UpdateTool package
                                    // among the images was already run by GARRALIA340DeviceUpdate
                                    // during the upload.
                                    if (deviceInfo.p_DeviceType != GARRALIA.SharedClasses.Enums.DeviceType.deviceGT340)
                                    {
                                        // No restart is needed, so the firmware stopped before the
                                        // upload is started again; the start result is not
                                        // checked.
                                        if (execGarralia270Image.Count() == 0)
                                        {
                                            // no update requiring a power off of the device has been noticed, just start the firmware
                                            StartProcess("garralia270app", true);
                                        }

                                        m_DelegateUpdateProgressBar?.Invoke(m_Progress = 100);

                                        m_DelegateUpdateStatus?.Invoke("Update completed.");
                                        Log.Instance.LogMsg("Update completed.", Log.Level.Info);

                                        if (execGarralia270Image.Count() > 0)
                                        {
                                            bool isPoweredOff = false;
                                            
                                            // An FPGA image on a PCB of issue 9 or higher powers
                                            // the device off; any other restart-type image, or an
                                            // FPGA image on a PCB of issue 8, reboots it.
                                            if (execGarralia270Image.Any(i => i.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.FirmwareFpga && deviceInfo.p_PcbIssue >= 9))
                                            {
                                                Log.Instance.LogMsg("FPGA was updated, device will be powered off.", Log.Level.Info);
                                                isPoweredOff = PoweroffDevice();
                                            }
                                            else
                                            {
                                                Log.Instance.LogMsg("Device will be restarted.", Log.Level.Info);
                                                // The reboot result is not checked; isPoweredOff
                                                // stays false, so the restart message is shown
                                                // either way.
                                                RestartDevice();
                                            }

                                            // USB is disabled after the restart or power-off
                                            // command has been sent; a failure only becomes a
                                            // status line, and the update still counts as
                                            // successful.
                                            if (DisableUsbOnReboot)
                                            {
                                                try
                                                {
                                                    LogMe("Disabling USB network connection", Log.Level.Info);
                                                    ToggleUSB(false);
                                                }
                                                catch (Exception e)
                                                {
                                                    m_DelegateUpdateStatus?.Invoke("USB connection could not be disabled (error=" + e.Message + ")");
                                                }
                                            }

                                            if (isPoweredOff)
                                            {
                                                LogMe(string.Empty, "z_msgUpdateCompletedPoweredOff", "z_capUpdateCompleted", Log.Level.Info, MessageBoxIcon.Exclamation);
                                            }
                                            else
                                            {
                                                LogMe(string.Empty, "z_msgUpdateCompletedRestart", "z_capUpdateCompletedRestart", Log.Level.Info, MessageBoxIcon.Exclamation);
                                            }

                                            _returnValue = true;
                                        }
                                        else
                                        {
                                            LogMe(string.Empty, "z_msgUpdateCompleted", "z_capUpdateCompleted", Log.Level.Info, MessageBoxIcon.Information);
                                        }
                                    }
                                    else
                                    {
                                        // For the 340 no restart command is sent from here; the
                                        // status line tells the user to reboot by hand if the
                                        // device has not rebooted within 30 seconds.
                                        m_DelegateUpdateStatus?.Invoke(_ResManager.GetString("z_msgUpdateCompletedRestart", System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n") + " If the device doesn't reboot within the 30 seconds, please manually reboot the device!");
                                        Log.Instance.LogMsg("GARRALIA340 update completed!", Log.Level.Info);
                                    }

                                    // Store IP- and Port number to xml
                                    Log.Instance.LogMsg("Update process done, storing custom IP address to XML " + ip_address_device, Log.Level.Error);
                                    // The device address is stored only after a successful upload,
                                    // so a failed update leaves the stored address unchanged.
                                    MelviVik.XML.XMLDeviceConnection deviceConnectionXml = new MelviVik.XML.XMLDeviceConnection();
                                    deviceConnectionXml.StoreGARRALIA270IP(ip_address_device);
                                }
                            }
                        }
                    }
                }
            }
            catch (SshTransferException)
            {
                // An SSH transfer failure ends the run without a dialog and leaves _returnValue as
                // it was; GetDeviceInfo turns its own SSH failures into this exception type.
                waitThreadUpdateFinish = false;
            }
            catch (Exception e)
            {
                waitThreadUpdateFinish = false;
                _returnValue = false;
                // Other failures are shown through LogMe with the localized device update error
                // texts and kept in m_Exception for the caller.
                LogMe(e.Message, "z_msgDeviceUpdateError", "z_capDeviceUpdateError", MessageBoxIcon.Hand);
                m_Exception = e;
            }
            finally
            {
                // Runs on success and failure alike: resets and hides the bar, gives the
                // force-update and software-update controls back, and releases UpdateDevice's wait
                // loop, which then re-enables the button.
                m_DelegateUpdateProgressBar?.Invoke(m_Progress = 0);

                mainDeviceUser.ModifyVisibleProgressBar(false);
                enabledForceUpdateCheckBoxDelegate?.Invoke(true);
                delegateEnabledUpdateSoftware?.Invoke(true);

                waitThreadUpdateFinish = false;
                p_waitUpdateDevice = false;
            }
        }

        /// <summary>
        /// Updates a RAPsodyBox over SSH. Element 0 of the parameter array may carry device info;
        /// otherwise the box is queried. A registered box asks the server for images and installs
        /// them through UpdateFirmware, while an unregistered or offline one falls back to the
        /// package built into the application when the box reports version "0" or the update is
        /// forced. p_updateSuccess starts true and is cleared on each failure path.
        /// </summary>
        public void UploadAndRunUpdatePackage(object parameters)
        {
            //parameter 0 is the device info or null
            GARRALIA.SharedClasses.GARRALIADeviceInfo deviceInfo = null;
            p_waitUpdateDevice = true;
            p_updateSuccess = true;

            try
            {
                p_deviceIsUpToDate = true;
                p_deviceRegistered = true;
                try
                {
                    // Reading element 0 throws for an empty array, a null parameter or a
                    // non-array, and the cast throws for a wrong element type; each of these falls
                    // back to null, and the box is queried below.
                    deviceInfo = (GARRALIA.SharedClasses.GARRALIADeviceInfo)((Array)parameters).GetValue(0);
                }
                catch (Exception)
                {
                    deviceInfo = null;
                }

                // Called without a null check, so the host has to assign
                // p_DelegateSetupProgressBar before this path runs.
                p_DelegateSetupProgressBar(0, 100, 1);

                EnableControls(false);

                // Makes sure the local update folder for the device's software code exists before
                // images are downloaded into it; the SDTdynamicUpdate branch does the same with
                // that code written out.
                if (mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)
                {
                    if (!Directory.Exists(General.GetRAPsodyBoxUpdateFolder(GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)))
                        Directory.CreateDirectory(General.GetRAPsodyBoxUpdateFolder(GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate));
                }
                else
                {
                    string DIRECTORY = General.GetRAPsodyBoxUpdateFolder(mainDeviceUser.p_softwareCode);
                    if (!Directory.Exists(DIRECTORY))
                        Directory.CreateDirectory(DIRECTORY);
                }

                // Remote folder on the box where the package is copied, made executable and run.
                string PATH_UPDATE_DIRECTORY = "/home/pi/";

                UpdateRequestResponse update = null;
                GARRALIARapsodyCommunicationSSH rapsodyCommunicationSSH = new GARRALIARapsodyCommunicationSSH(false, false);

                if (deviceInfo == null)
                {
                    p_DelegateUpdateProgressBar?.Invoke(m_Progress = 10);
                    p_DelegateUpdateStatus?.Invoke("Getting device information.");
                    // The flag passed is true for each software code except GARRALIA12x.
                    deviceInfo = rapsodyCommunicationSSH.GetGARRALIADeviceInfo(MainForm.SOFTWARECODE != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x);
                }

                if (m_CustomLicenseFilePath == string.Empty)
                {
                    if ((MainForm.SOFTWARECODE == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate) || (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x))
                    {
                        m_CustomLicenseFilePath = MainForm.licensePath == null ? string.Empty : MainForm.licensePath;
                    }
                }

                if (mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)
                {
                    p_LicenseNo = MelviVik.License.LicenseLogic.p_UpdateLicenceNumber;
                    p_LicenseSerialNo = MelviVik.License.LicenseLogic.p_Serial;
                }

                m_Environment = mainDeviceUser.p_Environment;

                ExtranetProxyClient extranetProxyclient = new ExtranetProxyClient(string.Empty, string.Empty, p_LicenseSerialNo, p_LicenseNo);

                // The server is asked for images only when it knows the box's PCB serial id; the
                // force flag sent below is m_ForceUpdate alone, without the database flag that the
                // network device path adds.
                if (extranetProxyclient.PcbSerialIdRegistered(deviceInfo.p_PcbSerialId))
                {
                    update = extranetProxyclient.CreateDeviceUpdateRequest(deviceInfo, m_Environment, m_ForceUpdate, mainDeviceUser.p_softwareCode, mainDeviceUser.p_versionApp);

                    if (update.updateImages.Count > 0)
                    {
                        p_deviceIsUpToDate = false;
                        UpdateFirmware(update, rapsodyCommunicationSSH, PATH_UPDATE_DIRECTORY);
                    }
                    else
                    {
                        // An empty valid response means the box is current, and an empty invalid
                        // response whose message mentions the missing PCB ID marks the box as
                        // unregistered. Any other invalid response sets no status and leaves
                        // p_updateSuccess true.
                        if (update.isValid == true)
                        {
                            p_DelegateUpdateStatus?.Invoke("Firmware of RAPsodyBox is up to date.");
                        }
                        else if (update.friendlyMessage.Contains("The PCB ID of the device was not provided."))
                        {
                            p_deviceRegistered = false;
                            p_DelegateUpdateStatus?.Invoke("Your device is not registered on the Extranet.");
                            p_updateSuccess = false;
                        }

                        p_DelegateUpdateProgressBar?.Invoke(100);
                    }
                }
                else
                {
                    // Reachability of the server's base URL only chooses between the two messages;
                    // both count as a failed update.
                    bool access_www = SharedMethods.CheckInternetConnection(extranetProxyclient.GetBaseUrl());
                    p_updateSuccess = false;
                    p_deviceRegistered = false;
                    if (access_www)
                    {
                        p_DelegateUpdateStatus?.Invoke("Your device is not registered on the Extranet.");
                    }
                    else
                    {
                        p_DelegateUpdateStatus?.Invoke("You don't have access to  Internet to perform a firmware update via Extranet.");
                    }

                    p_DelegateUpdateProgressBar?.Invoke(100);
                    // Falls back to the package embedded in the application when the box reports
                    // version "0" or the update is forced; the call goes through the device user
                    // control's Online instance and passes on whether the server could be reached.
                    if (rapsodyCommunicationSSH.GetVersion().Equals("0") || m_ForceUpdate)
                    {
                        mainDeviceUser.Online.ForceUpdateFirmwareRAPsodyBox(access_www);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception above marks the update as failed and shows its message: GARRALIA12x
                // devices get the modal box through the host's delegate, the others a plain
                // MessageBox.
                p_updateSuccess = false;
                p_DelegateUpdateStatus?.Invoke("RAPsodyBox Update failed.");

                p_DelegateUpdateProgressBar?.Invoke(100);
                if (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x)
                    MessageBox.Show(e.Message);
                else
                    p_DelegateShowModalMessageBox?.Invoke(e.Message, "RAPsodyBox Update failed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                // Runs whether or not the update worked: clears the busy flag, re-enables the
                // update button and gives the host's software-update and force-update controls
                // back.
                p_waitUpdateDevice = false;
                mainDeviceUser.EnableControl(false);
                EnableControls(true);

                delegateEnabledUpdateSoftware?.Invoke(true);
                enabledForceUpdateCheckBoxDelegate?.Invoke(true);
            }
        }

        /// <summary>
        /// Downloads the server's images into the RAPsodyBox folder, copies the first image's file
        /// to the box, makes it executable and runs it with sudo, adding " 1" when the update is
        /// forced. The box's output decides whether it was upgraded: text containing "RAPsodyBox is
        /// up to date" means it was not. m_DelegateDeviceRestarted is called at the end with
        /// isUpgraded in each outcome, false when the download or copy failed.
        /// </summary>
        private void UpdateFirmware(UpdateRequestResponse updateResponse, GARRALIARapsodyCommunicationSSH rapsodyCommunicationSSH, String PATH_UPDATE_DIRECTORY)
        {
            bool isUpgraded = false;
            p_DelegateUpdateStatus?.Invoke("Check for a new firmware version.");
            p_DelegateUpdateProgressBar?.Invoke(20);

            string updateImageLocalPath = General.GetRAPsodyBoxUpdateFolder(mainDeviceUser.p_softwareCode);
            if (DownloadUpdateImages(updateResponse, updateImageLocalPath) == true)
            {
                // Only the first image is transferred and run; any further images in the response
                // are downloaded but not used here.
                string _fileName = updateResponse.updateImages[0].fileName;

                p_DelegateUpdateStatus?.Invoke("Transfer the update file to the device.");
                p_DelegateUpdateProgressBar?.Invoke(50);
                // The local source path joins the update folder and the file name with a
                // backslash.
                if (rapsodyCommunicationSSH.CopyFileWindowsToLinux(PATH_UPDATE_DIRECTORY, General.GetRAPsodyBoxUpdateFolder(mainDeviceUser.p_softwareCode) + "\\" + _fileName, "", ""))
                {
                    p_DelegateUpdateStatus?.Invoke("The file has been successfully transferred to the RAPsodyBox.");
                    p_DelegateUpdateProgressBar?.Invoke(60);
                    // Permissions are widened before execution so the package can be run as a
                    // program.
                    rapsodyCommunicationSSH.RunCommandSimple("sudo chmod 777 " + PATH_UPDATE_DIRECTORY + _fileName);
                    p_DelegateUpdateStatus?.Invoke("The update will start.");
                    p_DelegateUpdateProgressBar?.Invoke(70);
                    /* -----------------------Update execution--------------------------------*/
                    string resultCommand = rapsodyCommunicationSSH.RunCommandSimple("sudo " + PATH_UPDATE_DIRECTORY + _fileName + (m_ForceUpdate == true ? " 1" : String.Empty));

                    p_DelegateUpdateStatus?.Invoke("the file has been transferred to the RAPsodyBox.");
                    /*---------------------------------------------------------------------*/

                    if (resultCommand.Contains("RAPsodyBox is up to date"))
                    {
                        p_DelegateUpdateStatus?.Invoke("Firmware is up to date.");
                    }
                    else
                    {
                        p_DelegateUpdateStatus?.Invoke("RAPsodyBox update completed.");
                        p_DelegateUpdateStatus?.Invoke("RAPsodyBox was updated, device will be restarted.");
                        isUpgraded = true;
                    }

                    p_DelegateUpdateProgressBar?.Invoke(100);
                }
                else
                {
                    // A failed copy marks the update as failed; the restart delegate below still
                    // receives false.
                    p_updateSuccess = false;
                }
            }
            else
            {
                p_updateSuccess = false;
            }
            m_DelegateDeviceRestarted?.Invoke(isUpgraded);
        }

        /// <summary>
        /// Installs the package embedded in the application resources on a RAPsodyBox without the
        /// server. The bytes are written to the local update folder, copied to /home/pi/ over SSH,
        /// made executable and run with the force argument " 1". accessWWW only adds a status line
        /// about the local version; an exception is shown as a message, and the restart delegate is
        /// then not called.
        /// </summary>
        public void ForceUpdateFirmwareRAPsodyBox(bool accessWWW)
        {
            try
            {
                GARRALIARapsodyCommunicationSSH rapsodyCommunicationSSH = new GARRALIARapsodyCommunicationSSH(false, false);
                bool isUpgraded = false;
                p_DelegateUpdateStatus?.Invoke("The firmware version of your device requires updating, because your device has an old version.");
                p_DelegateUpdateProgressBar?.Invoke(20);

                if (!accessWWW)
                {
                    p_DelegateUpdateStatus?.Invoke("The version you will install on your device is a local version.");
                    p_DelegateUpdateProgressBar?.Invoke(35);
                }

                string PATH_UPDATE_DIRECTORY = "/home/pi/";

                // For GARRALIAUploadandApplyUpdateBin the folder is General.GetUpdateFolder with
                // the SDTRAPsodyBox name; for other codes it is General.GetUpdateFolder(null)
                // followed by a backslash and that name.
                string updateFolderWin = mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIAUploadandApplyUpdateBin ? General.GetUpdateFolder(null) : General.GetUpdateFolder(RAPSODYBOX_APPNAME);
                updateFolderWin += mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIAUploadandApplyUpdateBin ? "\\" + RAPSODYBOX_APPNAME : string.Empty;

                string _filePath = updateFolderWin + "\\RAPsodyBoxUpdatePackage.self";

                // Overwrites any earlier copy of the package; File.WriteAllBytes throws when the
                // folder does not exist, which ends in the catch block below.
                File.WriteAllBytes(_filePath, Properties.Resources.RAPsodyBoxUpdatePackage);

                p_DelegateUpdateStatus?.Invoke("Transfer the update file to the device.");
                p_DelegateUpdateProgressBar?.Invoke(50);
                // When the copy fails nothing runs, and the restart delegate is called with false.
                if (rapsodyCommunicationSSH.CopyFileWindowsToLinux(PATH_UPDATE_DIRECTORY, _filePath, "", ""))
                {
                    p_DelegateUpdateStatus?.Invoke("The file has been successfully transferred to the RAPsodyBox.");
                    p_DelegateUpdateProgressBar?.Invoke(60);
                    rapsodyCommunicationSSH.RunCommandSimple("sudo chmod 777 " + PATH_UPDATE_DIRECTORY + "RAPsodyBoxUpdatePackage.self");
                    p_DelegateUpdateStatus?.Invoke("The update will start.");
                    p_DelegateUpdateProgressBar?.Invoke(70);
                    /*Update execution*/
                    string resultCommand = rapsodyCommunicationSSH.RunCommandSimple("sudo " + PATH_UPDATE_DIRECTORY + "RAPsodyBoxUpdatePackage.self 1");

                    p_DelegateUpdateStatus?.Invoke("the file has been transferred to the RAPsodyBox.");

                    if (resultCommand.Contains("RAPsodyBox is up to date"))
                    {
                        p_DelegateUpdateStatus?.Invoke("Firmware is up to date.");
                    }
                    else
                    {
                        p_DelegateUpdateStatus?.Invoke("RAPsodyBox update completed.");
                        p_DelegateUpdateStatus?.Invoke("RAPsodyBox was updated, device will be restarted.");
                        isUpgraded = true;
                    }

                    p_DelegateUpdateProgressBar?.Invoke(100);
                }
                m_DelegateDeviceRestarted?.Invoke(isUpgraded);
            }
            catch (Exception e)
            {
                if (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x)
                    MessageBox.Show(e.Message);
                else
                    p_DelegateShowModalMessageBox?.Invoke(e.Message, "Error RAPsodyBox update", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
        /// <summary>
        /// Current device info
        /// </summary>
        /// <param name="ipAddress">Get device Ip</param>
        /// <param name="pwd"></param>
        /// <param name="displayProgressBar"></param>
        /// <returns></returns>
        public GARRALIA.SharedClasses.GARRALIADeviceInfo GetDeviceInfo(string ipAddress, string pwd = "tallalin", bool displayProgressBar = true)
        {
            // A new TransferForm is created on each call and becomes the shared tf. With
            // displayProgressBar false, the transfer callbacks are detached for this download and
            // reattached in the finally block, and the status and progress calls are skipped.
            tf = new TransferForm(ipAddress, !m_ShowMessageBoxes, mainDeviceUser.sshCp_OnTransferStart, mainDeviceUser.sshCp_OnTransferProgress, mainDeviceUser.sshCp_OnTransferEnd);

            if (displayProgressBar == false)
            {
                tf.ManageDelegateOnFileTransfer(true, null, null, null);
            }

            if (displayProgressBar == true) {
                m_DelegateUpdateStatus?.Invoke("Getting device information.");
            }

            Log.Instance.LogMsg("Loading device information from device " + ipAddress, Log.Level.Info);

            if (displayProgressBar == true)
            {
                m_DelegateUpdateProgressBar?.Invoke(m_Progress = 10);
            }

            bool result;
            try
            {
                String webServiceIdentificationFileOnLinux = GetDeviceXmlPath(ipAddress);
                // The identification file is downloaded to device.xml in the DynamicUpdate folder,
                // replacing the copy from an earlier call.
                tf.AddDownloadScpFile(BusinessLogic.p_DynamicUpdateFolder + "\\device.xml", webServiceIdentificationFileOnLinux);
                result = true;
                System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
                stopWatch.Start();
                // ShowDialog runs the queued download modally and returns when it ends; p_result
                // then tells whether it worked.
                tf.ShowDialog();
                stopWatch.Stop();
                Console.WriteLine(stopWatch.Elapsed);
                // A failed transfer is raised as a timeout, which the general catch below turns
                // into the localized could-not-connect error.
                if (tf.p_result == false)
                {
                    result = false;
                    tf.ClearFiles();
                    throw new TimeoutException("Transfer timeout.");
                }
                tf.ClearFiles();
            }
            catch (SshTransferException)
            {
                // SSH failures are rethrown as SshTransferException with a fixed message, which
                // UpdateDeviceThread catches without showing a dialog.
                throw new SshTransferException("Could not load device information");
            }
            catch (Exception e)
            {
                Log.Instance.LogMsg("Error transferring identification file from device at address " + ipAddress + " exception: " + e.Message, Log.Level.Error);
                // Any other failure is logged with the address and replaced by the localized
                // could-not-connect message.
                throw new Exception(_ResManager.GetString("z_msgErrorCouldNotConnectToDevice", System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n");
            }
            finally
            {
                if (displayProgressBar == true)
                {
                    m_DelegateUpdateProgressBar?.Invoke(m_Progress = 15);
                }
                else
                {
                    // Reattaches the device user control's transfer callbacks that were detached
                    // for the silent download.
                    tf.ManageDelegateOnFileTransfer(false, mainDeviceUser.sshCp_OnTransferStart, mainDeviceUser.sshCp_OnTransferProgress, mainDeviceUser.sshCp_OnTransferEnd);
                }

                // When Utils.GetStatusUpdateDevice returns true for this control, the new form is
                // also told the connected device family.
                if (MelviVik.Helpers.Utils.GetStatusUpdateDevice(this))
                {
                    tf.SetDeviceFamily(mainDeviceUser.CurrentConnectedDeviceFamily);
                }
            }

            int wsVersion = 0;

            // The webservice version is queried only for the GARRALIA2xx default address and only
            // when its endpoint answers; any error is logged and the version stays 0.
            if (ipAddress == GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA2xx))
            {
                try
                {
                    if (checkWsStatus(ipAddress))
                    {
                        wsVersion = getWsVersion(ipAddress);
                    }
                }
                catch (Exception e)
                {
                    Log.Instance.LogMsg("Error checking webservice version: " + e.Message, Log.Level.Error);
                }
            }

            MelviVik.XML.XMLDeviceInfo xmlDeviceInfo = new MelviVik.XML.XMLDeviceInfo();
            if (result == true)
            {
                //update xml file
                xmlDeviceInfo.OpenDocument();
                // LoadDeviceInfo fills the fields, and the webservice version from the query above
                // then replaces the loaded one, 0 when it was not queried.
                xmlDeviceInfo.LoadDeviceInfo();
                xmlDeviceInfo.p_webserviceVersion = wsVersion.ToString();

                // A silent call for an SDTdynamicUpdate device returns only the equipment and PCB
                // numbers; these use Parse, which throws on non-numeric text, unlike the TryParse
                // calls below.
                if (!displayProgressBar && mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)
                {
                    GARRALIA.SharedClasses.GARRALIADeviceInfo deviceInfo270 = new GARRALIA.SharedClasses.GARRALIADeviceInfo();
                    deviceInfo270.p_EquipmentNr = Int64.Parse(xmlDeviceInfo.p_eqNr);
                    deviceInfo270.p_PcbNr = int.Parse(xmlDeviceInfo.p_PCBNr);
                    return deviceInfo270;
                }

                // The loaded parameters are logged only when dialogs are off and progress is
                // shown.
                if (!m_ShowMessageBoxes && displayProgressBar)
                {
                    LogMe("Loaded device parameters [eqNr=" + xmlDeviceInfo.p_eqNr + ",pcbNr=" + xmlDeviceInfo.p_PCBNr
                        + ",pcbIssue=" + xmlDeviceInfo.p_PCBIssue + ",firmware=" + xmlDeviceInfo.p_firmwareVersion
                        + ",fpga=" + xmlDeviceInfo.p_fpgaVersion + ",infoVersion=" + xmlDeviceInfo.p_infoVersion
                        + ",kernel=" + xmlDeviceInfo.p_kernelVersion + ",uboot=" + xmlDeviceInfo.p_ubootVersion
                        + ",webservice=" + xmlDeviceInfo.p_webserviceVersion + "]", Log.Level.Info);
                }
            }
            else
            {
                //just in case the transfer fails during an update (device connected to decode measurements), set it as version 1 to avoid the update of partition 2 (measurements).
                xmlDeviceInfo.p_eqNr = "1";
                xmlDeviceInfo.p_PCBSerialId = "1";
                xmlDeviceInfo.p_PCBNr = "1";
                xmlDeviceInfo.p_PCBIssue = "5";
                xmlDeviceInfo.p_firmwareVersion = "905";
                xmlDeviceInfo.p_fpgaVersion = "372";
                xmlDeviceInfo.p_infoVersion = "100";
                xmlDeviceInfo.p_kernelVersion = "906";
                xmlDeviceInfo.p_webserviceVersion = "0";
                xmlDeviceInfo.p_ubootVersion = "1";
            }

            // Values already held by the device user control replace the equipment number, the PCB
            // number and, when it is not null, the PCB serial id from the file.
            if (mainDeviceUser != null)
            {
                if (mainDeviceUser.deviceInfo2xx_340 != null)
                {
                    xmlDeviceInfo.p_eqNr = mainDeviceUser.deviceInfo2xx_340.p_EquipmentNr.ToString();
                    xmlDeviceInfo.p_PCBSerialId = mainDeviceUser.deviceInfo2xx_340.p_PcbSerialId == null ? xmlDeviceInfo.p_PCBSerialId : mainDeviceUser.deviceInfo2xx_340.p_PcbSerialId.ToString();
                    xmlDeviceInfo.p_PCBNr = mainDeviceUser.deviceInfo2xx_340.p_PcbNr.ToString();
                }
            }

            GARRALIA.SharedClasses.GARRALIADeviceInfo deviceInfo = new GARRALIA.SharedClasses.GARRALIADeviceInfo();
            // Each field is copied only when it parses as an int; an unparsable field keeps the
            // GARRALIADeviceInfo default. The equipment number also goes through int, so a value
            // beyond the Int32 range is not copied.
            int tmpValue = 0;
            if (int.TryParse(xmlDeviceInfo.p_PCBNr, out tmpValue))
            {
                deviceInfo.p_PcbNr = tmpValue;
            }
            if (int.TryParse(xmlDeviceInfo.p_eqNr, out tmpValue))
            {
                deviceInfo.p_EquipmentNr = tmpValue;
            }
            deviceInfo.p_PcbSerialId = xmlDeviceInfo.p_PCBSerialId;
            if (int.TryParse(xmlDeviceInfo.p_PCBIssue, out tmpValue))
            {
                deviceInfo.p_PcbIssue = tmpValue;
            }
            if (int.TryParse(xmlDeviceInfo.p_kernelVersion, out tmpValue))
            {
                deviceInfo.p_KernelVersionNo = tmpValue;
            }
            if (int.TryParse(xmlDeviceInfo.p_fpgaVersion, out tmpValue))
            {
                deviceInfo.p_FpgaVersionNo = tmpValue;
            }
            if (int.TryParse(xmlDeviceInfo.p_firmwareVersion, out tmpValue))
            {
                deviceInfo.p_FirmwareVersionNo = tmpValue;
            }
            if (int.TryParse(xmlDeviceInfo.p_webserviceVersion, out tmpValue))
            {
                deviceInfo.p_WebServiceVersionNo = tmpValue;
            }
            if (int.TryParse(xmlDeviceInfo.p_ubootVersion, out tmpValue))
            {
                deviceInfo.p_UbootVersionNo = tmpValue;
            }

            // For the GARRALIA340 address the device type is set and the 340 app version
            // information is fetched through the device user control. The FRAM version comes from
            // infoVersion, and the firmware version from that information replaces the one from
            // the file, both in the result and in xmlDeviceInfo.
            if (ipAddress == GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA340))
            {
                deviceInfo.p_DeviceType = GARRALIA.SharedClasses.Enums.DeviceType.deviceGT340;
                mainDeviceUser.p_GARRALIA340.p_device340Info = new WelreDor.GARRALIA340DeviceInfo();
                mainDeviceUser.p_GARRALIA340.p_device340Info = mainDeviceUser.p_GARRALIA340.GetGARRALIA340AppVersion();

                if (int.TryParse(xmlDeviceInfo.p_infoVersion, out tmpValue))
                {
                    mainDeviceUser.p_GARRALIA340.p_device340Info.p_FramVersion = tmpValue;
                    deviceInfo.p_FramVersion = tmpValue;
                }
                // For a version string of 1.2.3 followed by a carriage return, GetVersionDigits
                // yields 123, which becomes the firmware version number.
                if (int.TryParse(GetVersionDigits(mainDeviceUser.p_GARRALIA340.p_device340Info.p_FirmwareVersionAsString), out tmpValue))
                {
                    deviceInfo.p_FirmwareVersionNo = tmpValue;
                    xmlDeviceInfo.p_firmwareVersion = tmpValue.ToString();
                }
                if (int.TryParse(GetVersionDigits(mainDeviceUser.p_GARRALIA340.p_device340Info.p_UpdatePackageVersionAsString), out tmpValue))
                {
                    deviceInfo.p_UpdatePackageVersionNo = tmpValue;
                }

                // The apps information is serialised twice, once into the device user control's
                // 340 info and once into the returned device info.
                mainDeviceUser.p_GARRALIA340.p_device340Info.p_DeviceAppsVersionNo = mainDeviceUser.p_GARRALIA340.GetGARRALIA340AppsInfoToJSONString(mainDeviceUser.p_GARRALIA340.p_device340Info);
                deviceInfo.p_DeviceAppsVersionNo = mainDeviceUser.p_GARRALIA340.GetGARRALIA340AppsInfoToJSONString(mainDeviceUser.p_GARRALIA340.p_device340Info);
            }

            return deviceInfo;
        }

        /// <summary>
        /// Turns a dotted version into a digit string: text from the first carriage return on is
        /// dropped and the dots are removed, so 2.10.4 gives 2104. A string without dots comes back
        /// unchanged.
        /// </summary>
        private string GetVersionDigits(string tmpValue)
        {
            string newTmpValue = string.Empty;
            int index = tmpValue.IndexOf("\r");
            if (index != -1)
            {
                tmpValue = tmpValue.Substring(0, index);
            }
            string[] values = tmpValue.Split('.');
            for (int co = 0; co < values.Length; co++)
            {
                newTmpValue += values[co];
            }
            return newTmpValue;
        }

        /// <summary>
        /// Chooses the identification file by address: the GARRALIA340 default address gets the 340
        /// file, any other address the garralia270app file. The address is validated on the device
        /// user control first, on each call.
        /// </summary>
        private string GetDeviceXmlPath(string ipAddress)
        {
            mainDeviceUser.ValidateIPAddress(true);
            if (ipAddress == GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA340))
            {
                return "/var/garralia280info/sdtappInfo.xml";
            }
            else
            {
                return "/var/lock/garralia270appInfo.xml";
            }
        }

        /// <summary>
        /// Returns the local copy of a device database, or an empty string. A cached path returns
        /// the backup path without asking the device again; otherwise the file is downloaded only
        /// if it exists on the device, and only a successful download enters the cache.
        /// </summary>
        private string GetDeviceDb(String _fullTargetFilePath)
        {
            string downloadPath = String.Empty;

            if (m_DbCache.Contains(_fullTargetFilePath))
            {
                downloadPath = GetBackupFullPath(_fullTargetFilePath);
            }
            else
            {
                if (tf.FileExistsOnLinux(_fullTargetFilePath))
                {
                    downloadPath = DownloadDeviceDb(_fullTargetFilePath);
                    if (downloadPath != string.Empty)
                    {
                        m_DbCache.Add(_fullTargetFilePath);
                    }
                }
            }

            return downloadPath;
        }

        /// <summary>
        /// Downloads a device file into the backup folder under its own name. An older backup of
        /// the same name is deleted first, so a failed download never leaves a previous copy at the
        /// returned path; failure shows the close-process error and returns an empty string.
        /// </summary>
        private string DownloadDeviceDb(String _fullTargetFilePath)
        {
            string res = GetBackupFullPath(_fullTargetFilePath);

            if (!Directory.Exists(BusinessLogic.p_BackupFolder))
            {
                Directory.CreateDirectory(BusinessLogic.p_BackupFolder);
            }
            else
            {
                if (File.Exists(res))
                {
                    //delete old file
                    File.Delete(res);
                }
            }

            tf.AddDownloadScpFile(res, _fullTargetFilePath);

            tf.ShowDialog();

            // The queue is cleared before the result is read, so it is empty on both exits.
            tf.ClearFiles();

            if (tf.p_result == false)
            {
                LogMe("Could not download device database (" + Path.GetFileName(_fullTargetFilePath) + ")", "z_msgCloseProcessError", "z_capCloseProcessError", MessageBoxIcon.Hand);
                return "";
            }
            else
            {
                return res;
            }
        }
        /// <summary>
        /// Queues the stop command for the firmware and the reboot as system commands and runs both
        /// in one dialog; on failure the queue is cleared and the start-process error shown.
        /// </summary>
        private bool RestartDevice()
        {
            m_DelegateUpdateStatus?.Invoke("Device will be restarted.");

            tf.AddSystemCommandScp("/sbin/garralia270stop", false);     //stop garralia270app
            tf.AddSystemCommandScp("/sbin/reboot", false);		//reboot device

            tf.ShowDialog();

            if (tf.p_result == false)
            {
                tf.ClearFiles();
                LogMe(string.Empty, "z_msgStartProcessError", "z_capStartProcessError", MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same sequence as RestartDevice with the power-off command and its own error text; the
        /// result tells UpdateDeviceThread which completion message to show.
        /// </summary>
        private bool PoweroffDevice()
        {
            m_DelegateUpdateStatus?.Invoke("Device will be powered off.");

            tf.AddSystemCommandScp("/sbin/garralia270stop", false);     //stop garralia270app
            tf.AddSystemCommandScp("/sbin/poweroff", false);     //power off device

            tf.ShowDialog();

            if (tf.p_result == false)
            {
                tf.ClearFiles();
                LogMe(string.Empty, "z_msgPowerOffError", "z_capPowerOffError", MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops the firmware before a Firmware image is uploaded; UploadUpdateImages does not
        /// check the result, so a failed stop shows an error while the upload continues.
        /// </summary>
        private bool StopGARRALIA270app()
        {
            m_DelegateUpdateStatus?.Invoke("Stopping firmware .");
            tf.AddGARRALIA270StopCommand();
            tf.ShowDialog();
            if (tf.p_result == false)
            {
                tf.ClearFiles();
                LogMe(string.Empty, "z_msgCloseProcessError", "z_capCloseProcessError", MessageBoxIcon.Hand);
                return false;
            }
            else
            {
                Log.Instance.LogMsg("Firmware stopped.", Log.Level.Info);
            }
            tf.ClearFiles();
            return true;
        }

        /// <summary>
        /// Used before XmlLibrary images are uploaded, with the image's target file name as the
        /// process name; the caller does not check the result.
        /// </summary>
        private bool StopProcess(String _processName)
        {
            m_DelegateUpdateStatus?.Invoke("Stopping process.");
            tf.AddProcessScp(_processName);
            tf.ShowDialog();

            if (tf.p_result == false)
            {
                tf.ClearFiles();
                LogMe(string.Empty, "z_msgCloseProcessError", "z_capCloseProcessError", MessageBoxIcon.Hand);
                return false;
            }
            else
            {
                Log.Instance.LogMsg("Stopped process.", Log.Level.Info);
            }

            tf.ClearFiles();

            return true;
        }

        /// <summary>
        /// Runs a command on the device through AddCommandScp; UpdateDeviceThread uses it to start
        /// garralia270app again with its output kept out of the log.
        /// </summary>
        private bool StartProcess(String _processName, bool suppressLoggingOutput)
        {
            m_DelegateUpdateStatus?.Invoke("Starting process.");
            tf.AddCommandScp(_processName, true, suppressLoggingOutput);

            tf.ShowDialog();

            if (tf.p_result == false)
            {
                tf.ClearFiles();
                LogMe(string.Empty, "z_msgStartProcessError", "z_capStartProcessError", MessageBoxIcon.Hand);
                return false;
            }
            else
            {
                Log.Instance.LogMsg("Started process.", Log.Level.Info);
            }

            tf.ClearFiles();

            return true;
        }

        /// <summary>
        /// Downloads each server image to a local work folder and returns false once an image fails
        /// all its attempts. Database images are skipped while UpdateDb is false. The work folder
        /// is the update folder plus the image id unless a folder is passed, in which case all
        /// images share it; the shared _returnValue is set to true first, and the loop stops before
        /// the next image once it is false.
        /// </summary>
        public bool DownloadUpdateImages(UpdateRequestResponse updateResponse, String _updateImageLocalPath = "")
        {
            _returnValue = true;
            FtpConnection ftpConnection;
            String _fullTargetFilePath;
            string workPath = String.Empty;

            m_DelegateUpdateStatus?.Invoke("Retrieved update firmware information, downloading files..");

            foreach (UpdateImage updateImage in updateResponse.updateImages)
            {
                if (_returnValue == false)
                {
                    break;
                }
                if (updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.Database && UpdateDb == false)
                {
                    //database update not enabled, continue..
                    continue;
                }

                if (_updateImageLocalPath == string.Empty)
                {
                    // For an image with id 42 the file lands in the update folder's subfolder 42.
                    workPath = Path.Combine(BusinessLogic.p_UpdateFolder, updateImage.id.ToString());
                }
                else
                {
                    workPath = _updateImageLocalPath;
                }
                
                _fullTargetFilePath = Path.Combine(workPath, updateImage.fileName);

                if (EnableUpdateImageFtpCaching && File.Exists(_fullTargetFilePath))
                {
                    m_DelegateUpdateStatus?.Invoke(String.Format("File {0}/{1} (v{2}) fetched from local cache.", updateImage.filePath, updateImage.fileName, updateImage.version));
                }
                else
                {
                    if (!Directory.Exists(workPath))
                    {
                        Directory.CreateDirectory(workPath);
                    }
                    // A new FtpConnection is created per image and again for each retry; it drives
                    // the shared progress bar through the two delegates.
                    ftpConnection = new FtpConnection(m_DelegateUpdateProgressBar, m_DelegateSetupProgressBar);
                    ftpConnection.SetupFTPParameters(updateImage.ftpHost, updateImage.ftpUserName, updateImage.ftpPassword);

                    bool isSuccess;
                    // Attempts run from retry 0 up to m_retries inclusive; with the default of 3
                    // that is one first try and three retries.
                    for (int retry = 0; retry <= m_retries; retry++)
                    {
                        Log.Instance.LogMsg("Downloading " + updateImage.imageDescription + " (v" + updateImage.version + ")", Log.Level.Info);

                        if (retry == 0)
                        {
                            m_DelegateUpdateStatus?.Invoke("Downloading " + updateImage.imageDescription);
                        }
                        else
                        {
                            m_DelegateUpdateStatus?.Invoke(string.Format("Downloading " + updateImage.imageDescription + " (retry {0}).", retry));
                            ftpConnection = new FtpConnection(m_DelegateUpdateProgressBar, m_DelegateSetupProgressBar);
                            ftpConnection.SetupFTPParameters(updateImage.ftpHost, updateImage.ftpUserName, updateImage.ftpPassword);
                        }

                        ftpConnection.DownloadFile(updateImage.filePath, _fullTargetFilePath, updateImage.fileName);
                        isSuccess = ftpConnection.p_Success;
                        if (isSuccess)
                        {
                            Log.Instance.LogMsg(String.Format("File {0}/{1} (v{2}) downloaded.", updateImage.filePath, updateImage.fileName, updateImage.version), Log.Level.Info);
                            break;
                        }
                        // After the last failed attempt the error is shown and _returnValue set
                        // false, which stops the outer loop before its next image.
                        if (retry == m_retries)
                        {
                            LogMe("Could not download the " + updateImage.imageDescription + " from the FTP server, aborting update process.",
                                "z_msgDeviceUpdateError", "z_capDeviceUpdateError", MessageBoxIcon.Hand);
                            _returnValue = false;
                        }
                    }
                }
                // One step per image that was not skipped as a database, whether it was fetched,
                // taken from the cache or failed.
                m_DelegateUpdateProgressBar?.Invoke(++m_Progress);
            }
            // FtpConnection scaled the shared bar to the file size; the update goes on in percent.
            m_DelegateSetupProgressBar?.Invoke(0, 100, m_Progress);

            return _returnValue;
        }

        /// <summary>
        /// Uploads each image to the device and installs it by type, throwing on the first transfer
        /// or install failure. Files come from the update folder and the image id, or from the
        /// image's own filePath for offline updates. Each image is uploaded under its temporary
        /// name, copied to its target name when the names differ, and then run or installed; true
        /// is returned once the loop completes.
        /// </summary>
        public bool UploadUpdateImages(List<UpdateImage> updateImages, bool isOfflineUpdate)
        {
            m_DelegateUpdateStatus?.Invoke("Files retrieved, uploading to device..");
            
            string localInstallPath;


            foreach (UpdateImage updateImage in updateImages)
            {
                // Progress advances once before and once after each image, including database
                // images skipped because UpdateDb is false.
                m_DelegateUpdateProgressBar?.Invoke(++m_Progress);
                if (!isOfflineUpdate)
                {
                    localInstallPath = Path.Combine(BusinessLogic.p_UpdateFolder, updateImage.id.ToString());
                }
                else
                {
                    localInstallPath = updateImage.filePath;
                }
                localInstallPath = Path.Combine(localInstallPath, updateImage.fileName);

                // The running firmware is stopped before its file is replaced, and an XmlLibrary
                // image stops the process named like its target file.
                if (updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.Firmware)
                {
                    StopGARRALIA270app();
                }
                else if (updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.XmlLibrary)
                {
                    StopProcess(updateImage.targetFileName);
                }


                if (updateImage.imageType != GARRALIA.SharedClasses.Enums.UpdateImageType.Database || UpdateDb)
                {
                    Log.Instance.LogMsg(String.Format("Uploading {0} (v{1})", updateImage.imageDescription, updateImage.version), Log.Level.Info);
                    m_DelegateUpdateStatus?.Invoke(String.Format("Uploading {0} (v{1})", updateImage.imageDescription, updateImage.version));

                    // The remote path is plain concatenation, so targetFilePath has to end with a
                    // slash.
                    tf.AddUploadScpFile(localInstallPath, updateImage.targetFilePath + updateImage.tempFileName);
                    tf.ShowDialog();
                    tf.ClearFiles();

                    if (tf.p_result == false)
                    {
                        throw new Exception((String.Format("Error uploading {0}", updateImage.imageDescription)));
                    }

                    Log.Instance.LogMsg(String.Format("Uploaded {0} (v{1}).", updateImage.imageDescription, updateImage.version), Log.Level.Info);

                    // UpdateTool images stay under their upload name, and GARRALIA340DeviceUpdate
                    // later runs targetFilePath plus targetFileName, so for those images the two
                    // names are expected to match.
                    if (updateImage.imageType != GARRALIA.SharedClasses.Enums.UpdateImageType.UpdateTool && updateImage.tempFileName != updateImage.targetFileName)
                    {
                        Log.Instance.LogMsg("Replacing " + updateImage.imageTypeDisplayName + ".", Log.Level.Info);
                        m_DelegateUpdateStatus?.Invoke("Replacing " + updateImage.imageTypeDisplayName + ".");
                        // Copies the uploaded temporary file onto the target name on the device
                        // through one queued task.
                        tf.AddCopyScpTask(updateImage.targetFilePath + updateImage.tempFileName, updateImage.targetFilePath + updateImage.targetFileName);
                        tf.ShowDialog();
                        tf.ClearFiles();
                        if (tf.p_result == false)
                        {
                            throw new Exception("Error copying " + updateImage.imageTypeDisplayName + ", aborting update process.");
                        }

                        Log.Instance.LogMsg(updateImage.imageTypeDisplayName + " replaced.", Log.Level.Info);
                    }

                    switch (updateImage.imageType)
                    {
                        case GARRALIA.SharedClasses.Enums.UpdateImageType.Database:
                            // Records for the DbUpdated property that a database reached the
                            // device.
                            m_DbUpdated = true;
                            break;
                        case GARRALIA.SharedClasses.Enums.UpdateImageType.ExecScript:
                        case GARRALIA.SharedClasses.Enums.UpdateImageType.ExecProgram:
                            Log.Instance.LogMsg("Installing " + updateImage.imageTypeDisplayName + " (v" + updateImage.version + ").", Log.Level.Info);
                            tf.ClearFiles();
                            m_DelegateUpdateStatus?.Invoke("Installing " + updateImage.imageTypeDisplayName + " (v" + updateImage.version + ").");

                            // ExecProgram images run the fixed webservice.update path, relative to
                            // the remote working directory, instead of their own file; ExecScript
                            // images run their own fullTargetFilePath.
                            if (updateImage.imageType == GARRALIA.SharedClasses.Enums.UpdateImageType.ExecProgram)
                            {
                                tf.AddSystemCommandScp("./../home/webservice.update", false);
                            }
                            else
                            {
                                tf.AddSystemCommandScp(updateImage.fullTargetFilePath, false);
                            }
                            tf.ShowDialog();
                            tf.ClearFiles();
                            if (tf.p_result == false)
                            {
                                throw new Exception("Error Installing " + updateImage.imageTypeDisplayName + ", aborting update process.");
                            }

                            Log.Instance.LogMsg(updateImage.imageTypeDisplayName + " Installed.", Log.Level.Info);
                            break;
                        case GARRALIA.SharedClasses.Enums.UpdateImageType.UpdateTool:
                            m_DelegateUpdateStatus?.Invoke("Installing " + updateImage.imageTypeDisplayName + " (v" + updateImage.version + ").");
                            // Runs the 340 update package over a separate SSH session; failure
                            // throws and aborts the whole update.
                            m_update340Success = GARRALIA340DeviceUpdate(updateImage);
                            if (!m_update340Success)
                            {
                                throw new Exception("Error Installing " + updateImage.imageTypeDisplayName + ", aborting update process.");
                            }
                            break;
                    }
                }
                m_DelegateUpdateProgressBar?.Invoke(++m_Progress);
            }
            return true;
        }
        #region TestFlash
        /// <summary>
        /// Default of 30 write and read-back cycles.
        /// </summary>
        public bool TestFlash()
        {
            return TestFlash(30);
        }
        /// <summary>
        /// Flash write and read-back test: uploads the local firmware.tallalin file to numbered
        /// names in /home, downloads each copy back, compares it byte by byte with the original and
        /// finally deletes the copies. For i = 7 the name ends in .007. The read phase runs only
        /// when every upload succeeded, and a failed cleanup returns false whatever the comparisons
        /// gave.
        /// </summary>
        public bool TestFlash(int noOfTests)
        {
            // Creates the shared form for the GARRALIA2xx default address only when none exists
            // yet.
            if (tf == null)
                tf = new TransferForm(GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA2xx), !m_ShowMessageBoxes, mainDeviceUser.sshCp_OnTransferStart, mainDeviceUser.sshCp_OnTransferProgress, mainDeviceUser.sshCp_OnTransferEnd);

            bool result = true;
            String targetFilePath = BusinessLogic.p_UpdateFolder + "//firmware.tallalin";

            mainDeviceUser.ValidateIPAddress(true);

            // An empty validated address ends the test before any transfer.
            if (mainDeviceUser.IpAddress == String.Empty)
            {
                return false;
            }

            //Write flash
            for (int i = 1; i <= noOfTests; i++)
            {
                string linux_path = "/home/garralia270app." + i.ToString().PadLeft(3, '0');
                LogMe("Uploading firmware (" + i.ToString() + ")");
                tf.AddUploadScpFile(targetFilePath, linux_path);
                tf.ShowDialog();
                LogMe("Firmware uploaded.", Log.Level.Info);
                if (tf.p_result == false)
                {
                    tf.ClearFiles();
                    LogMe("Error uploading firmware!!", Log.Level.Error);
                    result = false;
                }
                tf.ClearFiles();
            }

            //Read flash
            if (result == true)
            {
                for (int i = 1; i <= noOfTests; i++)
                {
                    String localFilePath = BusinessLogic.p_DynamicUpdateFolder + "\\garralia270app." + i.ToString().PadLeft(3, '0');
                    String linuxFilePath = "/home/garralia270app." + i.ToString().PadLeft(3, '0');
                    LogMe("Downloading firmware from device (" + i.ToString() + ")");
                    tf.AddDownloadScpFile(localFilePath, linuxFilePath);
                    tf.ShowDialog();
                    LogMe("Firmware downloaded.", Log.Level.Info);
                    if (tf.p_result == false)
                    {
                        tf.ClearFiles();
                        LogMe("Error downloading firmware!!", Log.Level.Error);
                        result = false;
                        // A failed download marks the test failed and skips the comparison for
                        // that copy.
                        continue;
                    }
                    tf.ClearFiles();

                    // The downloaded copy of each number is compared with the file that was
                    // uploaded.
                    if (FileCompare(localFilePath, targetFilePath) == true)
                    {
                        LogMe("Compare: file copy " + i.ToString() + " OK", Log.Level.Info);
                    }
                    else
                    {
                        LogMe("Compare: file copy " + i.ToString() + " NOT OK!!!!", Log.Level.Info);
                        result = false;
                    }
                }
            }

            //delete test file
            LogMe("Clean up: remove test files from tallalin.");
            // One shell glob removes every numbered copy in a single command.
            tf.AddCommand("rm /home/garralia270app.*");

            tf.ShowDialog();

            if (tf.p_result == false)
            {
                tf.ClearFiles();
                LogMe("Error cleaning up", Log.Level.Error);
                return false;
            }

            tf.ClearFiles();

            LogMe("Clean up OK.");

            return result;
        }
        /// <summary>
        /// Compares two local files: the same path returns true at once and different lengths
        /// return false; otherwise bytes are read in step until they differ or the first file ends.
        /// The final subtraction is zero only when both streams reached the end together, both
        /// returning -1.
        /// </summary>
        private bool FileCompare(string file1, string file2)
        {
            // Determine if the same file was referenced two times.
            if (file1 == file2)
            {
                // Return true to indicate that the files are the same.
                return true;
            }

            int file1_byte;
            int file2_byte;
            System.IO.FileStream fs1 = new System.IO.FileStream(file1, System.IO.FileMode.Open);
            System.IO.FileStream fs2 = new System.IO.FileStream(file2, System.IO.FileMode.Open);

            // Check the file sizes. If they are not the same, the files 
            // are not the same.
            if (fs1.Length != fs2.Length)
            {
                // Close the file
                fs1.Close();
                fs2.Close();

                // Return false to indicate files are different
                return false;
            }
            else
            {
                // Read and compare a byte from each file until either a
                // non-matching set of bytes is found or until the end of
                // file1 is reached.
                do
                {
                    // Read one byte from each file.
                    file1_byte = fs1.ReadByte();
                    file2_byte = fs2.ReadByte();
                }
                while ((file1_byte == file2_byte) && (file1_byte != -1));
            }

            // Close the files.
            fs1.Close();
            fs2.Close();

            // Return the success of the comparison. "file1_byte" is 
            // equal to "file2_byte" at this point only if the files are 
            // the same.
            return ((file1_byte - file2_byte) == 0);
        }
        #endregion

        /// <summary>
        /// Enables or disables the USB devices matching a fixed hardware id pattern by running
        /// devcon.exe from the resources folder relative to the current working directory. Standard
        /// output is read to the end before WaitForExit, which keeps the child from blocking on a
        /// full output pipe; the output itself is not used.
        /// </summary>
        private void ToggleUSB(bool _enable)
        {
            System.Diagnostics.Process cmdProc = new System.Diagnostics.Process();
            String deviceTypeUSB = "Vid_0525";

            //start new process
            cmdProc.StartInfo.UseShellExecute = false;
            cmdProc.StartInfo.RedirectStandardOutput = true;
            cmdProc.StartInfo.FileName = @"resources\devcon.exe";
            if (_enable)
            {
                cmdProc.StartInfo.Arguments = "enable @USB\\" + deviceTypeUSB + "*";
            }
            else
            {
                cmdProc.StartInfo.Arguments = "disable @USB\\" + deviceTypeUSB + "*";
            }
            cmdProc.Start();

            //get commandline output
            string commandExecOutput = cmdProc.StandardOutput.ReadToEnd();

            cmdProc.WaitForExit();
        }

        /// <summary>
        /// Message-only form: shown without a caption and logged at Error level.
        /// </summary>
        private void LogMe(string _extraErrorMsg)
        {
            LogMe(_extraErrorMsg, string.Empty, string.Empty,
                    Log.Level.Error, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Chooses the dialog icon from the level: Warning gives the exclamation icon, Error the
        /// hand icon, anything else the information icon.
        /// </summary>
        private void LogMe(string _extraErrorMsg, Log.Level _logLevel)
        {
            MessageBoxIcon _msgIcon;
            if (_logLevel == Log.Level.Warning)
            {
                _msgIcon = MessageBoxIcon.Exclamation;
            }
            else if (_logLevel == Log.Level.Error)
            {
                _msgIcon = MessageBoxIcon.Hand;
            }
            else
            {
                _msgIcon = MessageBoxIcon.Asterisk;
            }

            LogMe(_extraErrorMsg, string.Empty, string.Empty,
                _logLevel, _msgIcon);
        }

        /// <summary>
        /// Label without caption, logged at Error level; the caption key passed on is empty.
        /// </summary>
        private void LogMe(string _extraErrorMsg, string _errorLabel, MessageBoxIcon _msgIcon)
        {
            LogMe(_extraErrorMsg, _errorLabel, string.Empty,
                Log.Level.Error, _msgIcon);
        }

        private void LogMe(string _extraErrorMsg, string _errorLabel, string _captionLabel, MessageBoxIcon _msgIcon)
        {
            LogMe(_extraErrorMsg, _errorLabel, _captionLabel,
                Log.Level.Error, _msgIcon);
        }

        /// <summary>
        /// Common sink for messages: resolves the localized label, shows a dialog when
        /// ShowMessageBoxes is set, then sends the text to the status delegate and the log. The
        /// text is the label, a space and the extra message, so an empty label gives " message" and
        /// an empty extra message gives "label ". GARRALIA12x devices get the modal box through the
        /// host's delegate with a fixed Error caption and icon instead of the requested icon.
        /// </summary>
        private void LogMe(string _extraErrorMsg, string _errorLabel, string _captionLabel, Log.Level _logLevel, MessageBoxIcon _msgIcon)
        {
            string errorLabel = string.Empty;
            if (_errorLabel != string.Empty)
            {
                errorLabel = _ResManager.GetString(_errorLabel, System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n");
            }
            string errorMsg = (errorLabel + " ").Trim() + " " + _extraErrorMsg;

            if (ShowMessageBoxes)
            {
                if (_errorLabel == string.Empty)
                {
                    if (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x)
                        MessageBox.Show(errorMsg);
                    else
                        p_DelegateShowModalMessageBox?.Invoke(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                else
                {
                    // The caption is looked up only when an error label was given.
                    String captionMsg = _ResManager.GetString(_captionLabel, System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n");
                    if (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x)
                        MessageBox.Show(errorMsg, captionMsg, MessageBoxButtons.OK, _msgIcon);
                    else
                        p_DelegateShowModalMessageBox?.Invoke(errorMsg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
            }
            // Status and log are written whether or not a dialog was shown.
            p_DelegateUpdateStatus?.Invoke(errorMsg);
            Log.Instance.LogMsg(errorMsg, _logLevel);

        }

        /// <summary>
        /// Default status handler set by the constructor; it forwards to UpdateStatus, which logs
        /// string messages at Info level and ignores other objects.
        /// </summary>
        public void LocalUpdateHandler(object msg)
        {
            UpdateStatus(msg);
        }

        public void UpdateStatus(object msg)
        {
            if (msg is string)
            {
                Log.Instance.LogMsg(msg as string, Log.Level.Info);
            }
        }

        public void UpdateProgressBar(int value)
        {
        }

        public void SetupProgressBar(int min, int max, int value)
        {
        }

        /// <summary>
        /// Probes the device's XML web service endpoint. Only a response with status 200 gives
        /// true; HttpWebRequest throws a WebException for error statuses and network failures, and
        /// any exception gives false.
        /// </summary>
        public bool checkWsStatus(string ipAddress)
        {
            try
            {
                WebClient myWebClient = new WebClient();
                var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/cgi-bin/xmlservice.cgi", ipAddress));
                // The response is closed, or the third request waits for a free connection.
                using (var response = (HttpWebResponse)request.GetResponse())

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the web service for its version and reads /envelope/body/version from the XML
        /// reply. A success status other than 200 gives -1, and text that is not an integer gives 0
        /// through TryParse, so a reply of 12 gives 12 and abc gives 0. Network and XML errors
        /// propagate; GetDeviceInfo catches and logs them.
        /// </summary>
        public int getWsVersion(string ipAddress)
        {
            int response = -1;
            string rawtext = string.Empty;

            WebClient myWebClient = new WebClient();
            var request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/cgi-bin/xmlservice.cgi?action=getversion", ipAddress));
            using (var httpResponse = (HttpWebResponse)request.GetResponse())

            if (httpResponse.StatusCode == HttpStatusCode.OK)
            {
                System.Xml.XmlDocument xmldocOut = new System.Xml.XmlDocument();
                xmldocOut.Load(httpResponse.GetResponseStream());
                int.TryParse(xmldocOut.DocumentElement.SelectSingleNode(@"/envelope/body/version").InnerText, out response);
            }
            return response;
        }

        /// <summary>
        /// Moves the update button horizontally, keeping its Y position, and marshals to the
        /// button's thread when called from another.
        /// </summary>
        public void ChangeLocationButtonUpdateDevice(int locationX)
        {
            if (!btn_UpdateDevice.InvokeRequired)
            {
                btn_UpdateDevice.Location = new Point(locationX, btn_UpdateDevice.Location.Y);
            }
            else
            {
                btn_UpdateDevice.Invoke(new MethodInvoker(delegate
                {
                    btn_UpdateDevice.Location = new Point(locationX, btn_UpdateDevice.Location.Y);
                }));
            }
        }

        /// <summary>
        /// Worker body of a Checker update, started with the force flag boxed as its parameter. It
        /// asks the server whether an update applies; without internet, or when the Checker has no
        /// application, the firmware shipped in Resources\GARRALIAChecker is flashed, otherwise the
        /// first server image is downloaded and flashed. The success flag on
        /// p_updateFirmwareChecker carries the result, and the finally block reports it, closes the
        /// port and either looks for the Checker again or restarts port scanning.
        /// </summary>
        public void UpdateCheckerDevice(object parameters)
        {
            MelviVik.GARRALIAChecker.UpdateChecker garraliaCheckerDetection = mainDeviceUser.p_Checker;

            bool forceUpdate = (bool)parameters;
            m_ForceUpdate = forceUpdate;
            // Called without a null check, as are some status and progress calls below, so the
            // host has to assign these delegates before the Checker path runs.
            m_DelegateSetupProgressBar(0, 100, 0);
            p_waitUpdateDevice = true;
            // Set for the duration of the update; the finally block clears it only after the
            // Checker has been looked for again.
            mainDeviceUser.p_Checker.WaitUpdateFinish = true;
            mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware = false;
            bool isUpToDate = false;

            try
            {
                if (mainDeviceUser.p_Checker.IsCheckerConnected())
                {
                    GARRALIA.SharedClasses.GARRALIADeviceInfo deviceCheckerInfo = mainDeviceUser.p_Checker.p_deviceInfo;

                    m_Environment = mainDeviceUser.p_Environment;

                    p_DelegateUpdateStatus?.Invoke("Getting device information.");
                    m_DelegateUpdateProgressBar(20);

                    UpdateRequestResponse update = null;
                    if ((MainForm.SOFTWARECODE == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate) || (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate && mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x))
                    {
                        // Unlike the other paths, the license path is overwritten here whenever
                        // the combination matches, even when the caller set one.
                        m_CustomLicenseFilePath = MainForm.licensePath == null ? string.Empty : MainForm.licensePath;
                    }

                    if (mainDeviceUser.p_softwareCode == GARRALIA.SharedClasses.Enums.SoftwareCode.SDTdynamicUpdate)
                    {
                        p_LicenseNo = MelviVik.License.LicenseLogic.p_UpdateLicenceNumber;
                        p_LicenseSerialNo = MelviVik.License.LicenseLogic.p_Serial;
                    }

                    ExtranetProxyClient extranetProxyclient = new ExtranetProxyClient(string.Empty, string.Empty, p_LicenseSerialNo, p_LicenseNo);
                    m_Environment = mainDeviceUser.p_Environment;

                    update = extranetProxyclient.CreateDeviceUpdateRequest(deviceCheckerInfo, m_Environment, m_ForceUpdate || m_ForceUpdateDb, mainDeviceUser.p_softwareCode, mainDeviceUser.p_versionApp);

                    // A valid response is accepted unless its status code is NODEVICE, and a
                    // Checker without application is updated regardless of the response; anything
                    // else is reported as a powered-off Checker.
                    if ((update.isValid == true && update.statusCode != "NODEVICE") || mainDeviceUser.p_Checker.IsNoApp)
                    {
                        // Preset to true and handed to the updater, which returns the new value.
                        mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware = true;
                        System.Windows.Forms.Application.DoEvents();

                        // The local firmware is used when the server cannot be reached or the
                        // Checker has no application, so the latter case also works without
                        // internet.
                        if (!SharedMethods.CheckInternetConnection(extranetProxyclient.GetBaseUrl()) || mainDeviceUser.p_Checker.IsNoApp)
                        {
                            string updatepath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resources\\GARRALIAChecker");
                            m_DelegateUpdateStatus("Check for a new firmware version.");
                            p_DelegateUpdateProgressBar?.Invoke(30);

                            mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware = mainDeviceUser.p_updateFirmwareChecker.UpdateFirmwareFile(updatepath, mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware, forceUpdate, ref garraliaCheckerDetection);
                            // After a failed local flash the port list is refreshed, but only when
                            // the device user control has a window handle.
                            if (!mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware)
                                if (mainDeviceUser.IsHandleCreated)
                                    mainDeviceUser.RefreshAllPortComDevices();
                        }
                        else
                        {
                            if (update.updateImages.Count > 0)
                            {
                                m_DelegateUpdateStatus("Check for a new firmware version.");
                                p_DelegateUpdateProgressBar?.Invoke(30);
                                string updateImageLocalPath = General.GetCheckerUpdateFolder();
                                // Turns dialogs off so download errors only reach the status line;
                                // the flag is not restored afterwards.
                                ShowMessageBoxes = false;
                                if (DownloadUpdateImages(update, updateImageLocalPath) == true)
                                {
                                    string _fileName = update.updateImages[0].fileName;
                                    updateImageLocalPath = Path.Combine(updateImageLocalPath, _fileName);
                                    mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware = mainDeviceUser.p_updateFirmwareChecker.UpdateFirmwareFileFromExtranet(updateImageLocalPath, mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware, forceUpdate, ref garraliaCheckerDetection);

                                    if (!mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware)
                                        if (mainDeviceUser.IsHandleCreated)
                                            mainDeviceUser.RefreshAllPortComDevices();
                                }
                                else
                                {
                                    mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware = false;
                                }
                            }
                            else
                            {
                                // No images means the Checker is current; success stays true and
                                // the finally block suppresses the completion message.
                                isUpToDate = true;
                                m_DelegateUpdateStatus("Firmware of GARRALIA Checker is up to date.");
                            }
                        }

                        // After a Checker without application was flashed, its port is searched
                        // again, the no-app state cleared and the device information refreshed,
                        // also as the current device when the Checker family is connected.
                        if (mainDeviceUser.p_Checker.IsNoApp && mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware)
                        {
                            String portName = mainDeviceUser.p_Checker.p_checkerCommunication.PortName;
                            mainDeviceUser.p_Checker.CheckerFindPortCom(portName);
                            mainDeviceUser.p_Checker.IsNoApp = false;
                            if (mainDeviceUser.CurrentConnectedDeviceFamily == GARRALIA.SharedClasses.Enums.DeviceFamilyType.Checker)
                            {
                                mainDeviceUser.CurrentConnectedDevice = mainDeviceUser.p_Checker.p_deviceInfo;
                            }
                            mainDeviceUser.InitInfoDevice(GARRALIA.SharedClasses.Enums.DeviceFamilyType.Checker);
                        }
                        else if (mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware && mainDeviceUser.p_ButtonDeviceFamilyTypeClicked == GARRALIA.SharedClasses.Enums.DeviceFamilyType.Checker)
                        {
                            mainDeviceUser.InitInfoDevice(GARRALIA.SharedClasses.Enums.DeviceFamilyType.Checker);
                        }
                    }
                    else
                    {
                        if (mainDeviceUser.p_softwareCode != GARRALIA.SharedClasses.Enums.SoftwareCode.GARRALIA12x)
                            MessageBox.Show("Your Checker device is powered off, please turn it on again.");
                        else
                            p_DelegateShowModalMessageBox?.Invoke("Your Checker device is powered off, please turn it on again.", "GARRALIA Checker update", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
                else
                {
                    // A Checker that is not connected gets its port closed and port scanning
                    // resumed; the finally block still runs afterwards.
                    m_DelegateUpdateStatus("Your Checker device is powered off, please turn it on again.");
                    mainDeviceUser.p_Checker.p_checkerCommunication.ClosePort(true);
                    p_waitUpdateDevice = false;
                    mainDeviceUser.ManageScanPortCom(true);
                }
            }
            catch (Exception e)
            {
                // Errors only reach the console; the update is marked failed and the port closed.
                Console.WriteLine("Error : " + e.Message);
                mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware = false;

                mainDeviceUser.p_Checker.CloseCheckerPort();
            }
            finally
            {
                p_waitUpdateDevice = false;

                p_updateSuccess = mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware;
                if (mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware)
                {
                    if (!isUpToDate)
                    {
                        m_DelegateUpdateStatus("GARRALIA Checker: Update completed.");
                    }
                }
                else
                {
                    m_DelegateUpdateStatus("GARRALIA Checker: Update failed.");
                }
                mainDeviceUser.p_Checker.CloseCheckerPort();
                enabledForceUpdateCheckBoxDelegate?.Invoke(true);
                EnableControls(true);
                mainDeviceUser.EnableControl(false);
                delegateEnabledUpdateSoftware?.Invoke(true);

                // A failed update restarts port scanning only when the Checker is gone, while a
                // successful one looks for it again on its last port.
                if (mainDeviceUser.p_updateFirmwareChecker.SuccessUpdateFirmware == false)
                {
                    if (!mainDeviceUser.p_Checker.IsCheckerConnected())
                    {
                        mainDeviceUser.ManageScanPortCom(true);
                    }
                }
                else
                {
                    mainDeviceUser.p_Checker.CheckerFindPortCom(mainDeviceUser.p_Checker.p_checkerCommunication.PortName);
                }
                // The Checker's watch goes on once the update has read the Checker again.
                mainDeviceUser.p_Checker.WaitUpdateFinish = false;
            }
        }

        /// <summary>
        /// Sets the force flag from outside: writes it into OptionsSetting when present and makes
        /// ForceUpdateDb and UpdateDb follow it, the same coupling LoadDefaultSettings applies on a
        /// click.
        /// </summary>
        public void ChangeForceUpdate(bool forceUpdate)
        {
            if (m_ConfigManager.OptionsSetting != null)
            {
                m_ConfigManager.OptionsSetting.ForceUpdate = forceUpdate;
            }
            m_ForceUpdate = forceUpdate;
            ForceUpdateDb = m_ForceUpdate;
            UpdateDb = m_ForceUpdate;
        }

        /// <summary>
        /// Starts an update unless one is running: the busy flag is set at once so a second click
        /// is ignored, the host's force-update and software-update controls are locked and the
        /// button is disabled. Each update path re-enables it in its finally block; exceptions
        /// raised before a path starts only reach the console.
        /// </summary>
        private void btn_UpdateDevice_Click(object sender, EventArgs e)
        {
            if (!p_waitUpdateDevice)
            {
                p_waitUpdateDevice = true;

                enabledForceUpdateCheckBoxDelegate?.Invoke(false);

                delegateEnabledUpdateSoftware?.Invoke(false);

                try
                {
                    btn_UpdateDevice.Enabled = false;

                    LoadDefaultSettings();

                    MainDeviceUserUpdate();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// While an update runs the hover shows a warning tooltip; otherwise a shown tooltip is
        /// hidden.
        /// </summary>
        private void btn_UpdateDevice_MouseHover(object sender, EventArgs e)
        {
            if (p_waitUpdateDevice)
            {
                toolTipUpdateDevice.ShowAlways = true;
                toolTipUpdateDevice.ToolTipIcon = ToolTipIcon.Warning;
                toolTipUpdateDevice.SetToolTip(btn_UpdateDevice, "An update is running");
            }
            else
            {
                toolTipUpdateDevice.Hide(btn_UpdateDevice);
            }
        }

        /// <summary>
        /// Reads the key bit information from the GARRALIA2xx default address and shows entry 20 of
        /// p_KeyBit. On failure the error is shown with the device update texts and then a second
        /// plain message is reported, so with dialogs on two boxes appear.
        /// </summary>
        private void btn_WebserviceKey_Click(object sender, EventArgs e)
        {
            try
            {
                MelviVik.TALLALIN.Synchronisation.Messages.KeyBitInfo keyBitInfo = new MelviVik.TALLALIN.Synchronisation.Messages.KeyBitInfo();

                MelviVik.TALLALIN.Synchronisation.DigitalMessageTransfer digMessTransfer = new MelviVik.TALLALIN.Synchronisation.DigitalMessageTransfer(GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA2xx));
                digMessTransfer.ReadKeyBitInformation(keyBitInfo);
                MessageBox.Show(keyBitInfo.p_KeyBit[20].ToString(), "Webservice key enabled");
            }
            catch (Exception ex)
            {
                LogMe(ex.Message, "z_msgDeviceUpdateError", "z_capDeviceUpdateError", MessageBoxIcon.Hand);
                LogMe("Webservice check failed.", Log.Level.Info);
            }
        }

        /// <summary>
        /// These three wrappers forward to the device user control's GARRALIA340 helper and add
        /// nothing of their own.
        /// </summary>
        private void WaitTimeout(uint second, TaskCompletionSource<bool> tsc, TaskCompletionSource<bool> tscTimer)
        {
            mainDeviceUser.p_GARRALIA340.WaitTimeout(second, tsc, tscTimer);
        }

        private bool waitForDevicePowerOn(uint timeout)
        {
            return mainDeviceUser.p_GARRALIA340.WaitForDevicePowerOn(timeout);
        }
        private void _waitForDevice(TaskCompletionSource<bool> tsc, TaskCompletionSource<bool> tscTimer)
        {
            mainDeviceUser.p_GARRALIA340.WaitForDevice(tsc, tscTimer);
        }

        /// <summary>
        /// Runs an uploaded 340 package over its own SSH session with the 340 address and
        /// credentials: chmod 777 first, then the package itself, with " 1" appended when the
        /// update is forced. The result reflects the run's exit code only: a failed chmod is
        /// logged, but a run returning 0 still gives true. An unconnected session returns false; an
        /// exception is logged, the session closed and false returned.
        /// </summary>
        private bool GARRALIA340DeviceUpdate(UpdateImage updateImage)
        {
            bool isOk = false;

            SshExec sshCmd = new SshExec(GARRALIA.SharedClasses.Helpers.Utils.GetDeviceIPAdresse(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA340), GARRALIA.SharedClasses.Helpers.Utils.GetDeviceUser(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA340), GARRALIA.SharedClasses.Helpers.Utils.GetDevicePwd(GARRALIA.SharedClasses.Enums.DeviceFamilyType.GARRALIA340));
            try
            {
                sshCmd.Connect();
                if (sshCmd.Connected == true)
                {
                    string fullPath = updateImage.targetFilePath + updateImage.targetFileName;

                    string stdOutput = string.Empty;
                    string stdError = string.Empty;
                    int ret = sshCmd.RunCommand("chmod 777 " + fullPath, ref stdOutput, ref stdError);
                    if (ret == 0)
                    {
                        isOk = true;
                    }
                    else
                    {
                        Log.Instance.LogMsg(stdError, Log.Level.Error);
                    }

                    // Update the device
                    stdOutput = string.Empty;
                    stdError = string.Empty;
                    m_DelegateUpdateStatus?.Invoke(String.Format("Run update package (v{0})", updateImage.version));

                    Log.Instance.LogMsg("run update package !", Log.Level.Info);

                    if (m_ForceUpdate)
                    {
                        ret = sshCmd.RunCommand(fullPath + " 1", ref stdOutput, ref stdError);
                    }
                    else
                    {
                        ret = sshCmd.RunCommand(fullPath, ref stdOutput, ref stdError);
                    }
                    if (ret == 0)
                    {
                        isOk = true;
                    }
                    else
                    {
                        isOk = false;
                        Log.Instance.LogMsg(stdError, Log.Level.Error);
                    }

                    sshCmd.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg(ex.Message, Log.Level.Error);
                sshCmd.Close();
            }

            return isOk;
        }

        private void GARRALIA340DeviceUpdateComplete()
        {
        }

        /// <summary>
        /// Reads the update package version from a log file on the device. The file text is split
        /// on #, and with exactly two parts the second is parsed as a Version whose major, minor
        /// and build numbers are joined, so x#1.4.2 gives 142. A missing file or another number of
        /// parts returns 0, and any failure becomes the localized could-not-connect error.
        /// </summary>
        private int GetDeviceUpdatePackageVersion(string ipAddress, bool visibleProgressBar = true)
        {
            try
            {
                String updatePackageVersionFileOnLinux = "/var/garralia280info/Log/updatePackageVersion.log";
                if (tf.FileExistsOnLinux(updatePackageVersionFileOnLinux))
                {
                    string updatePackageVersionFile = BusinessLogic.p_DynamicUpdateFolder + "\\updatePackageVersion.log";
                    tf.AddDownloadScpFile(updatePackageVersionFile, updatePackageVersionFileOnLinux);
                    tf.ShowDialog();

                    if (tf.p_result == false)
                    {
                        tf.ClearFiles();
                        throw new Exception("Transfer timeout.");
                    }
                    tf.ClearFiles();

                    string[] fileContent = File.ReadAllText(updatePackageVersionFile).Split('#');

                    if (fileContent.Length == 2)
                    {
                        Version version = new Version(fileContent[1]);
                        return int.Parse(string.Format("{0}{1}{2}", version.Major, version.Minor, version.Build));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error transferring update packge version file from device at address " + ipAddress + " exception: " + ex.Message, Log.Level.Error);
                throw new Exception(_ResManager.GetString("z_msgErrorCouldNotConnectToDevice", System.Globalization.CultureInfo.CurrentUICulture).Replace("\\n", "\n") + "\n\n");
            }
            finally
            {
                if (visibleProgressBar)
                {
                    m_DelegateUpdateProgressBar?.Invoke(m_Progress = 15);
                }
            }
            return 0;
        }
    }
}
