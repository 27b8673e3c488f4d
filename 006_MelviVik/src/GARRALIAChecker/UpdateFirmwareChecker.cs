/*
 * Picks a checker firmware image, either the highest-versioned "checker-x.y.z.bin" in a folder or
 * a given file path, and decides whether to flash it by comparing that version with the device's.
 * The device is reached through the UpdateChecker passed by ref. Both public update methods read
 * the version from the name after "checker-", pass the CheckVersion result to
 * UpdateFirmwareInDevice, and return its success value. UpdateFirmwareInDevice opens the port,
 * starts the flash, pumps UI events until the communication object reports UpdateFinish, and on
 * success rewrites stored device data through ReadWriteDataChecker. Status and progress reach the
 * host only through the optional delegate fields.
 */
using MelviVik.TALLALIN.Synchronisation;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using MelviVik.TALLALIN;
using WelreDor;
using MelviVik;

namespace MelviVik.GARRALIAChecker
{
    public class UpdateFirmwareChecker
    {
        private bool m_forceUpdate;
        private bool successUpdateFirmware = false;
        /// <summary>
        /// These callbacks are set by the host. Every use in this class checks for null first, so
        /// any of them may be left unset.
        /// </summary>
        public DelegateSetupProgressBar delegateSetupProgressBar;
        public DelegateUpdateProgressBar delegateUpdateProgressBarChecker;
        public DelegateUpdateStatus delegateUpdateStatus;
        public DelegateDoEvents delegateDoEvents;
        private WebserviceInterface.ExtranetProxy m_Extranet;
        private GARRALIA.SharedClasses.Enums.Environment m_environment;
        /// <summary>
        /// This is read-only and keeps its default value when the constructor runs outside runtime.
        /// </summary>
        public GARRALIA.SharedClasses.Enums.Environment p_environment
        {
            get
            {
                return m_environment;
            }
        }
        public bool ForceUpdate
        {
            get { return m_forceUpdate; }
            set { m_forceUpdate = value; }
        }

        private bool m_waitUpdateFinish = false;
        public bool p_waitUpdateFinish
        {
            get { return m_waitUpdateFinish; }
            set { m_waitUpdateFinish = value; }
        }
        public bool SuccessUpdateFirmware
        {
            get { return successUpdateFirmware; }
            set { successUpdateFirmware = value; }
        }
        public UpdateFirmwareChecker()
        {
            // In the Forms designer UsageMode is Designtime, so no extranet proxy is created there
            // and m_Extranet stays null.
            if (LicenseManager.UsageMode == LicenseUsageMode.Runtime)
            {
                m_Extranet = new WebserviceInterface.ExtranetProxy(
                string.Empty, string.Empty, MelviVik.Properties.Settings.Default.App_SoftwareCode.ToString(), true);

                // A base URL containing "extranet-test" selects Test, and any other URL selects
                // Production.
                m_environment = m_Extranet.GetBaseUrl().Contains("extranet-test") ? GARRALIA.SharedClasses.Enums.Environment.Test : GARRALIA.SharedClasses.Enums.Environment.Production;
            }
        }

        /// <summary>
        /// Returns the incoming success unchanged when the folder holds no matching image or when
        /// anything throws, for example a missing folder. The device's current version comes from
        /// checker.p_firmware.
        /// </summary>
        public bool UpdateFirmwareFile(string updateImageLocalPath, bool success, bool forceUpdate, ref UpdateChecker checker)
        {
            try
            {
                string imagePrefix = "checker-";
                // Only the top folder is searched, since GetFiles without a SearchOption does not
                // recurse.
                string[] fileLocal = System.IO.Directory.GetFiles(updateImageLocalPath, imagePrefix + "*.bin");

                if (fileLocal != null && fileLocal.Length > 0)
                {
                    int j = 0;
                    int prefixIndex = 0;
                    // Keeps the index of the file with the highest x.y.z version in its name, so
                    // "checker-1.10.0.bin" outranks "checker-1.9.0.bin".
                    for (int i = 1; i < fileLocal.Length; i++)
                    {
                        // A matching file with no x.y.z in its name gives an empty match, and new
                        // Version("") throws. The outer catch then skips the whole update.
                        if (new Version(Regex.Match(Path.GetFileName(fileLocal[i]), @"\d+\.\d+\.\d+").Value) > new Version(Regex.Match(Path.GetFileName(fileLocal[j]), @"\d+\.\d+\.\d+").Value))
                        {
                            j = i;
                        }
                    }
                    // The image is assumed to sit directly under a folder. If the path has no
                    // separator before "checker-", prefixIndex is -1, Substring throws and the exception is
                    // swallowed.
                    prefixIndex = fileLocal[j].LastIndexOf(Path.DirectorySeparatorChar + imagePrefix);
                    // Matching from the last separator plus "checker-" keeps digits in folder
                    // names out of the result, e.g. "C:\fw\2.0.0\checker-1.4.2.bin" gives
                    // "\checker-1.4.2.bin" and then "1.4.2".
                    Match versionMatch = Regex.Match(fileLocal[j].Substring(prefixIndex), @"\d+\.\d+\.\d+");
                    success = UpdateFirmwareInDevice(CheckVersion(versionMatch.Value, checker.p_firmware, forceUpdate), success, fileLocal[j], ref checker);
                }
            }
            catch (Exception ex)
            {
                // Ignore
            }
            return success;
        }

        /// <summary>
        /// Unlike UpdateFirmwareFile, updateImageLocalPath here is the full image file path, not a
        /// folder. An empty string skips everything and returns the incoming success.
        /// </summary>
        public bool UpdateFirmwareFileFromExtranet(string updateImageLocalPath, bool success, bool forceUpdate, ref UpdateChecker checker)
        {
            try
            {
                string imagePrefix = "checker-";
                if (updateImageLocalPath != String.Empty)
                {
                    // A null path passes the empty check, then throws here and is caught, so
                    // success comes back unchanged.
                    int prefixIndex = updateImageLocalPath.LastIndexOf(Path.DirectorySeparatorChar + imagePrefix);
                    Match versionMatch = Regex.Match(updateImageLocalPath.Substring(prefixIndex), @"\d+\.\d+\.\d+");
                    success = UpdateFirmwareInDevice(CheckVersion(versionMatch.Value, checker.p_firmware, forceUpdate), success, updateImageLocalPath, ref checker);
                }
            }
            catch (Exception ex)
            {
                // Ignore
            }
            return success;
        }

        /// <summary>
        /// Compares the dotted versions part by part, so "1.2.10" is newer than "1.2.9" and older
        /// than "1.3.0". A device version that is no dotted version, such as "0", is older than any
        /// image.
        /// </summary>
        private bool CheckVersion(string strVersion, string currVersion, bool forceUpdate)
        {
            bool boolNewVersion = false;

            // An empty string, as left by a failed regex match, means no update even when
            // forceUpdate is set.
            if (strVersion.Length > 0)
            {
                try
                {
                    // A part longer than about ten digits overflows Int32, which is handled
                    // below as "no update".
                    Version newVersion = new Version(strVersion);
                    Version oldVersion;
                    Version.TryParse(currVersion, out oldVersion);

                    // True when the image version is greater than the device's, or always when
                    // forceUpdate is set.
                    boolNewVersion = (!forceUpdate && newVersion.CompareTo(oldVersion) <= 0) ? false : true;
                }
                catch (OverflowException e)
                {
                    Console.WriteLine("The value is outside the range of the Int32 type.");
                    boolNewVersion = false;
                }
                catch (FormatException e)
                {
                    Console.WriteLine(e.Message);
                    boolNewVersion = false;
                }
            }
            return boolNewVersion;
        }

        /// <summary>
        /// Flashes fileName only when updateAvailable is true. Returns false on port or flash
        /// failure or an exception, true after settings are restored, and the incoming success
        /// otherwise.
        /// </summary>
        private bool UpdateFirmwareInDevice(bool updateAvailable, bool success, string fileName, ref UpdateChecker checker)
        {
            try
            {
                if (updateAvailable)
                {
                    // Progress jumps to 40 to mark that the device is about to be flashed.
                    ChangeStatusProgressBar("New firmware version of Checker is available", 40);

                    if (delegateDoEvents != null) delegateDoEvents();

                    // The port name comes from the communication object, so the checker must
                    // already have been set up with a port.
                    if (checker.OpenCheckerPort(checker.p_checkerCommunication.PortName))
                    {
                        // The flag is cleared before UpdateFirmware starts, so the wait below ends
                        // on this update's completion and not on a flag left set by an earlier
                        // run.
                        checker.p_checkerCommunication.UpdateFinish = false;
                        checker.UpdateFirmware(fileName);

                        // This loop runs on the calling thread and ends only when the
                        // communication object sets UpdateFinish. UI events are pumped only if
                        // delegateDoEvents is set.
                        while (!checker.p_checkerCommunication.UpdateFinish)
                        {
                            if (delegateDoEvents != null) delegateDoEvents();
                        }

                        if (!checker.p_checkerCommunication.SuccessUpdateFirmware)
                        {
                            if (delegateDoEvents != null) delegateDoEvents();

                            success = false;
                            ChangeStatusProgressBar("Update of Checker failed", 0);
                        }
                        else
                        {
                            ChangeStatusProgressBar("Firmware of Checker updated", 0);
                            if (delegateDoEvents != null) delegateDoEvents();
                            // The thread waits five seconds after a reported success before
                            // sending the device further commands.
                            Thread.Sleep(5000);
                            // When the device reports IsNoApp, InitOldFirmware runs before the
                            // stored data is read and written back.
                            if (checker.p_checkerCommunication.IsNoApp)
                            {
                                checker.InitOldFirmware();
                            }
                            ReadWriteDataChecker(ref checker);
                            success = true;
                            checker.Enable_Debug();
                            Thread.Sleep(200);
                        }
                    }
                    else
                    {
                        // The busy-connection callback gets the stored unauthorized-access message
                        // only when the port failure was flagged as unauthorized access.
                        if (checker.p_UnauthorizedAccessPortCom)
                        {
                            if (checker.p_checkerCommunication.delegateConnectionBusy != null)
                            {
                                checker.p_checkerCommunication.delegateConnectionBusy(checker.p_messageUnauthorizedAccessPortCom, true);
                            }
                        }
                        success = false;

                        Console.WriteLine("Unable to open Checker Serial port, test aborted");
                    }
                }
                else
                {
                    Console.WriteLine("Firmware of Checker is up to date");
                }
            }
            catch (Exception e)
            {
                success = false;
            }
            return success;
        }

        private void UpdateStatus(object msg)
        {
            if (delegateUpdateStatus != null) delegateUpdateStatus(msg);
        }

        private void UpdateProgressBar(int value)
        {
            if (delegateUpdateProgressBarChecker != null) delegateUpdateProgressBarChecker(value);
        }

        /// <summary>
        /// The status goes out before the progress value. Progress defaults to 0, and any exception
        /// from either callback is rethrown to the caller.
        /// </summary>
        public void ChangeStatusProgressBar(String msg, int progress = 0)
        {
            try
            {
                UpdateStatus(msg);
                UpdateProgressBar(progress);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public void SetupProgressBar(int min, int max, int value)
        {
            if (delegateSetupProgressBar != null) delegateSetupProgressBar(min, max, value);
        }

        /// <summary>
        /// Exceptions are swallowed here, so UpdateFirmwareInDevice still reports success even if
        /// this data step fails.
        /// </summary>
        private void ReadWriteDataChecker(ref UpdateChecker checker)
        {
            try
            {
                // These zeros are the starting values handed by ref to ReadAllData, and they are
                // what WriteAllData sends for any field it does not fill.
                long equipmentNumber = 0;
                int pcbNumber = 0;
                int batchNumber = 0;
                int batchYear = 0;
                int batchMonth = 0;
                int calibYear = 0;
                int calibMonth = 0;
                int calibDay = 0;
                byte deviceType = 0;
                // The data is rewritten only for revisions below OLD_FIRMWARE_VERSION on a device
                // not reporting IsNoApp. Otherwise nothing is read or written.
                if (checker.p_FirmwareRevision < UpdateChecker.OLD_FIRMWARE_VERSION && !checker.p_checkerCommunication.IsNoApp)
                {
                    checker.p_checkerCommunication.ReadAllData(ref equipmentNumber
                                , ref pcbNumber
                                , ref batchNumber
                                , ref batchYear
                                , ref batchMonth
                                , ref deviceType
                                , ref calibYear
                                , ref calibMonth
                                , ref calibDay
                                , checker.p_OldFirmware);
                    // Clearing p_OldFirmware between the read and the write matters: the data is
                    // read with the device's current flag but always written back with false, and
                    // the flag stays false on the checker afterwards.
                    checker.p_OldFirmware = false;
                    checker.p_checkerCommunication.WriteAllData(equipmentNumber, pcbNumber, batchNumber, batchYear, batchMonth, deviceType, calibYear, calibMonth, calibDay
                        , checker.p_OldFirmware);
                }
            }
            catch (Exception e)
            {
                //do Nothing
            }
        }
    }
}
