/*
 * Runs sensor identification and a firmware flash on a thread-pool thread and reports back to a
 * MainForm. Launch and LaunchAdvance call CheckerCommunication.IdentifySensor and, when it
 * succeeds, ManageData or ManageAdvanceData. These read the issue byte and refuse to flash when
 * its low three bits are all set; otherwise they set the bar to 10, wait for the bootloader, set
 * it to 30 and start CheckerCommunication.Update with this object as the progress target. Progress
 * comes back through ChangeProgressBar, which stores the value in valueProgressbar and hands the
 * display update to the form's thread with Invoke. ManageData flashes only old devices, while
 * ManageAdvanceData flashes every identified sensor.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using GARRALIA.SharedClasses;

namespace MelviVik
{
    public class UpdateChecker
    {
        System.Windows.Forms.Timer checkTimer;
        /// <summary>
        /// LogMessageEvent is called straight from the worker thread, while progress bar updates go
        /// through Invoke.
        /// </summary>
        MainForm mainForm;
        CheckerCommunication checkerCommunication;
        /// <summary>
        /// Copied from CheckerCommunication.UnauthorizedAccessPortCom after identification, to
        /// choose between the two failure messages.
        /// </summary>
        bool unauthorisedAccess;
        #region variable

        /// <summary>
        /// Delegate type matching UpdateBar, needed to pass it to Invoke together with an argument
        /// array.
        /// </summary>
        private delegate void ModifyProgressBar(string message, int valueProgressbar);
        private delegate void MethodCallUpdate(bool val);

        #endregion
        private string message = "In progress...Please wait !";
        /// <summary>
        /// Shared with CheckerCommunication: ChangeProgressBar sets it and the flash loop writes it
        /// through modifyValueProgressbar. ManageData passes its value, 30 at that point, as the
        /// flash's start value.
        /// </summary>
        public int valueProgressbar = 0;

        public UpdateChecker(MainForm form, CheckerCommunication checker)
        {
            mainForm = form;
            checkerCommunication = checker;
        }


        public void Launch()
        {
            bool resultIdentify = false;
            string serialNumber = "";
            // Identification and the whole flash run on a pool thread, so Launch returns before
            // any serial traffic takes place.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // The serial number filled in here is not used afterwards.
                    resultIdentify = this.checkerCommunication.IdentifySensor(ref serialNumber);
                    unauthorisedAccess = checkerCommunication.UnauthorizedAccessPortCom;
                    if (resultIdentify)
                    {
                        ManageData(resultIdentify);
                    }
                    else
                    {
                        // When identification fails, the access flag decides the message, pointing
                        // at another application holding the port when access was refused.
                        if (!unauthorisedAccess)
                        {
                            mainForm.LogMessageEvent("The sensor could not be identified. Please make sure the sensor is connected to the right Port and try again!.", true);
                        }
                        else
                        {
                            mainForm.LogMessageEvent("Could not access the port, make sure that no other application uses the port !", true);
                        }
                    }
                }
                finally
                {
                }
            });
        }


        public void LaunchAdvance()
        {
            bool resultIdentify;
            string serialNumber = "";
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // Same flow as Launch, but hands off to ManageAdvanceData, which also flashes
                    // sensors that are not old devices.
                    resultIdentify = this.checkerCommunication.IdentifySensor(ref serialNumber);
                    this.unauthorisedAccess = checkerCommunication.UnauthorizedAccessPortCom;
                    if (resultIdentify)
                    {
                        ManageAdvanceData(resultIdentify);
                    }
                    else
                    {
                        if (!unauthorisedAccess)
                        {
                            mainForm.LogMessageEvent("The sensor could not be identified. Please make sure the sensor is connected to the right Port and try again!.", true);
                        }
                        else
                        {
                            mainForm.LogMessageEvent("Could not access the port, make sure that no other application uses the port !", true);
                        }
                    }
                }
                finally
                {
                }
            });
        }


        /// <summary>
        /// Method used to change the state of progress bar.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="val"></param>
        public void ChangeProgressBar(string message, int val)
        {
            // The flash goes on from the value shown last.
            this.valueProgressbar = val;
            var changeProgressBarState = new ModifyProgressBar(UpdateBar);
            Object[] arguments = { message, val };
            if (this.mainForm != null)
            {
                // Invoke runs UpdateBar on the form's thread and blocks this thread until it
                // finishes; without a form, only the stored value changes.
                this.mainForm.Invoke(changeProgressBarState, arguments);
            }
        }

        private void UpdateBar(string message, int valueProgress)
        {
            this.mainForm.UpdateProgressBar(message, valueProgress);
            // At exactly 50, the form's UpdatePluginCode and UpdateData also run, still on the
            // form's thread. Flash progress counts up by one from 30, so this fires once the
            // transfer reaches 50.
            if (valueProgress.Equals(50))
            {
                MethodCallUpdate miCall = new MethodCallUpdate(mainForm.UpdatePluginCode);
                miCall(true);

                MethodCallUpdate miCall2 = new MethodCallUpdate(mainForm.UpdateData);
                miCall2(true);
            }
        }

        public void ManageData(bool resultIdentify)
        {
            try
            {
                // Launch calls this only after a successful identification, so from there the
                // false branch is never taken.
                if (resultIdentify)
                {
                    string path;
                    string preparePath;
                    this.mainForm.GetPortInformation();
                    // Only old devices are flashed here; any other identified sensor is reported
                    // as up to date.
                    if (checkerCommunication.OldDevice)
                    {
                        preparePath = "\\Resources\\GARRALIAChecker\\MelviVik_V";
                        // The firmware file name is built from the form's VersionNumber and must
                        // exist under Resources\GARRALIAChecker.
                        path = System.AppDomain.CurrentDomain.BaseDirectory + preparePath + this.mainForm.VersionNumber + ".bin";
                        uint issue;
                        // The layout flag comes from mainForm.IsOldDevice, not from the OldDevice
                        // result IdentifySensor just set.
                        issue = checkerCommunication.readIssue(mainForm.IsOldDevice);
                        // The update is blocked when all bits of the mask 0b111 are set in the
                        // issue value.
                        if ((issue & 0b111) == 0b111)
                        {
                            mainForm.LogMessageEvent("The sensor needs to be calibrated before updating. Please calibrate the sensor in the Advanced option!", true);
                        }
                        else
                        {
                            // The bar goes to 10 before waiting for boot mode and to 30 once boot
                            // mode is reached; 30 then becomes the flash's start value through
                            // valueProgressbar.
                            ChangeProgressBar("", 10);
                            if (!Checker.WaitForBootLoader(this.checkerCommunication))
                            {
                                mainForm.LogMessageEvent("Error taking sensor in boot mode", true);
                                // Stops without flashing if the bootloader wait reports failure.
                                return;
                            }
                            ChangeProgressBar("", 30);
                            // A false result covers no "ACK" after "boot", an unacknowledged block
                            // and a missing firmware file, all logged as the same error.
                            if (!this.checkerCommunication.Update(path, mainForm.IsOldDevice, this.valueProgressbar, this))
                            {
                                mainForm.LogMessageEvent("Error updating", true);
                            }
                        }
                    }
                    else
                    {
                        mainForm.LogMessageEvent("The sensor is already up-to-date.", true);
                        return;
                    }
                }
                else
                {
                    mainForm.LogMessageEvent("The sensor could not be identified", true);
                }
            }
            catch (Exception e)
            {
                // Any exception from the steps above is logged with its message rather than left
                // to end the pool thread.
                mainForm.LogMessageEvent("Error: " + e.Message, true);
            }

        }


        /// <summary>
        /// Same steps as ManageData, but a sensor that is not an old device is flashed as well,
        /// with the same firmware path, issue check and progress values as the old-device branch.
        /// </summary>
        public void ManageAdvanceData(bool resultIdentify)
        {
            try
            {
                if (resultIdentify)
                {
                    string path;
                    string preparePath;
                    this.mainForm.GetPortInformation();
                    if (checkerCommunication.OldDevice)
                    {
                        preparePath = "\\Resources\\GARRALIAChecker\\MelviVik_V";
                        path = System.AppDomain.CurrentDomain.BaseDirectory + preparePath + this.mainForm.VersionNumber + ".bin";
                        uint issue;
                        issue = checkerCommunication.readIssue(mainForm.IsOldDevice);
                        if ((issue & 0b111) == 0b111)
                        {
                            mainForm.LogMessageEvent("The sensor needs to be calibrated before updating. Please calibrate the sensor in the Advanced option!.", true);
                        }
                        else
                        {
                            ChangeProgressBar("", 10);
                            if (!Checker.WaitForBootLoader(this.checkerCommunication))
                            {
                                mainForm.LogMessageEvent("Error taking sensor in boot mode", true);
                                return;
                            }
                            ChangeProgressBar("", 30);
                            if (!this.checkerCommunication.Update(path, mainForm.IsOldDevice, this.valueProgressbar, this))
                            {
                                mainForm.LogMessageEvent("Error updating", true);
                            }
                        }
                    }
                    else
                    {
                        preparePath = "\\Resources\\GARRALIAChecker\\MelviVik_V";
                        
                        path = System.AppDomain.CurrentDomain.BaseDirectory + preparePath + this.mainForm.VersionNumber + ".bin";

                        uint issue;
                        issue = checkerCommunication.readIssue(mainForm.IsOldDevice);
                        if ((issue & 0b111) == 0b111)
                        {
                            mainForm.LogMessageEvent("The sensor needs to be calibrated before updating. Please calibrate the sensor in the Advanced option!", true);
                        }
                        else
                        {
                            ChangeProgressBar("", 10);
                            if (!Checker.WaitForBootLoader(this.checkerCommunication))
                            {
                                mainForm.LogMessageEvent("Error taking sensor in boot mode", true);
                                return;
                            }
                            ChangeProgressBar("", 30);
                            if (!this.checkerCommunication.Update(path, mainForm.IsOldDevice, this.valueProgressbar, this))
                            {
                                mainForm.LogMessageEvent("Error updating", true);
                            }
                        }
                    }
                }
                else
                {
                    mainForm.LogMessageEvent("The sensor could not be identified", true);
                }
            }
            catch (Exception e)
            {
                mainForm.LogMessageEvent("Error: " + e.Message, true);
            }
        }
    }
}
