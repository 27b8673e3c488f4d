/*
 * A minimized Windows Forms window that runs a transfer job against a remote host. Callers hand
 * work to the Add... methods, which forward to a FileTransfer object built in the constructor with
 * the remote IP, the form itself and two ManualResetEvents. Loading the form starts a worker
 * thread that calls FileTransfer.Run. The events link the two threads: StopThread sets the stop
 * event and waits on the stopped event while pumping UI messages. ThreadFinished reports a run
 * with a false p_result and then closes the form.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using MelviVik.TALLALIN.Synchronisation.Base;
using FSM.DotNetSSH;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;

namespace MelviVik.TALLALIN.Synchronisation
{
    /// <summary>
    /// Owns one FileTransfer for its lifetime; each public task method forwards to it.
    /// </summary>
    public class TransferForm : Form
    {
        #region Member Variablen
        /// <summary>
        /// Thread running WorkerThreadFunction; null until the form loads.
        /// </summary>
        Thread m_SyncThread = null;

        string m_RemoteIP;
        /// <summary>
        /// Backs p_result; it stays false unless set, and ThreadFinished treats false as a failed
        /// run.
        /// </summary>
        bool m_result;
        bool m_silentMode;

        /// <summary>
        /// Stop request shared with FileTransfer, set by StopThread and reset by StartThread.
        /// </summary>
        private ManualResetEvent m_EventStopThread;
        /// <summary>
        /// Shared with FileTransfer; StopThread waits on it to learn that the worker has stopped.
        /// </summary>
        private ManualResetEvent m_EventThreadStopped;

        /// <summary>
        /// The constructor binds the first five of these to this form's UI methods.
        /// m_DelegateUpdateStatus is bound only from outside, through the field or
        /// p_DelegateUpdateStatus.
        /// </summary>
        public DelegateStatusBarText m_DelegateStatusBarText = null;
        public DelegateThreadFinished m_DelegateThreadFinished = null;
        public DelegateUpdateProgressBar m_DelegateUpdateProgressBar = null;
        public DelegateSetupProgressBar m_DelegateSetupProgressBar = null;
        public DelegateProcessInfo m_DelegateProcessInfo = null;
        public DelegateUpdateStatus m_DelegateUpdateStatus = null;

        FileTransfer m_fileTransfer;


        #endregion Member Variablen

        //================================================================================
        //================================================================================
        // PUBLIC METHODEN

        public void SetDeviceFamily(DeviceFamilyType deviceFamily)
        {
            // Only a change of family reloads IP and password from Utils; calling with the current
            // family keeps the IP given to the constructor.
            if (deviceFamily != m_fileTransfer.DeviceFamily)
            {
                m_fileTransfer.IpAddress = Utils.GetDeviceIPAdresse(deviceFamily);
                m_fileTransfer.Pwd = Utils.GetDevicePwd(deviceFamily);

                m_fileTransfer.DeviceFamily = deviceFamily;
            }
        }

        /// <summary>
        /// Removing sets all three events to null, dropping every handler, including those given to
        /// the constructor. Adding combines handlers with +=, and a null argument leaves that event
        /// as it was.
        /// </summary>
        public void ManageDelegateOnFileTransfer(bool removeDelegate, FileTransferEvent remoteHostActionStart = null, FileTransferEvent remoteHostActionProgress = null, FileTransferEvent remoteHostActionEnd = null)
        {
            if (removeDelegate)
            {
                m_fileTransfer.p_RemoteHostActionProgress = null;
                m_fileTransfer.p_RemoteHostActionStart = null;
                m_fileTransfer.p_RemoteHostActionEnd = null;
            }
            else
            {
                m_fileTransfer.p_RemoteHostActionProgress += remoteHostActionProgress;
                m_fileTransfer.p_RemoteHostActionStart += remoteHostActionStart;
                m_fileTransfer.p_RemoteHostActionEnd += remoteHostActionEnd;
            }

        }

        /// <summary>
        /// The UI delegates and both events are created before FileTransfer, which receives the
        /// events and this form; the window starts minimized.
        /// </summary>
        public TransferForm(string ipAddress, bool silentMode, FileTransferEvent remoteHostActionStart, FileTransferEvent remoteHostActionProgress, FileTransferEvent remoteHostActionEnd)
        {
            InitializeComponent();

            m_silentMode = silentMode;

            m_DelegateSetupProgressBar = new DelegateSetupProgressBar(this.SetupProgressBar);
            m_DelegateUpdateProgressBar = new DelegateUpdateProgressBar(this.UpdateProgressBar);
            m_DelegateThreadFinished = new DelegateThreadFinished(this.ThreadFinished);
            m_DelegateProcessInfo = new DelegateProcessInfo(this.ProcessInfo);
            m_DelegateStatusBarText = new DelegateStatusBarText(this.StatusBarText);

            m_EventStopThread = new ManualResetEvent(false);
            m_EventThreadStopped = new ManualResetEvent(false);

            m_RemoteIP = ipAddress;

            m_fileTransfer = new FileTransfer(m_EventStopThread, m_EventThreadStopped, remoteHostActionStart, remoteHostActionProgress, remoteHostActionEnd, this, m_RemoteIP);

            this.WindowState = FormWindowState.Minimized;

        }

        /// <summary>
        /// Passes no host action handlers.
        /// </summary>
        public TransferForm(string ipAddress, bool silentMode)
            : this(ipAddress, silentMode, null, null, null)
        {
        }

        /// <summary>
        /// The form frmKeyUpload opens around the key upgrade; it names its callbacks and passes
        /// none (all null), so none is hooked up.
        /// </summary>
        public TransferForm(string ipAddress, bool silentMode, object currentFileTransfer, object totalFileTransfer, object log)
            : this(ipAddress, silentMode)
        {
        }

        public void AddDownloadScpFile(string localfile, string remotefile)
        {
            m_fileTransfer.AddDownloadScpFile(localfile, remotefile);
        }

        public void AddUploadScpFile(string localfile, string remotefile)
        {
            m_fileTransfer.AddUploadScpFile(localfile, remotefile);
        }

        public void AddProcess(string processName)
        {
            m_fileTransfer.AddProcess(processName);
        }

        public void AddProcessScp(string processName)
        {
            m_fileTransfer.AddProcessScp(processName);
        }

        public void AddGARRALIA270StopCommand()
        {
            m_fileTransfer.AddGARRALIA270StopCommand();
        }

        public void AddCopyTask(string localfile, string remotefile)
        {
            m_fileTransfer.AddCopyTask(localfile, remotefile);
        }

        public void AddCopyScpTask(string localfile, string remotefile)
        {
            m_fileTransfer.AddCopyScpTask(localfile, remotefile);
        }

        public void AddCommand(string commandString)
        {
            m_fileTransfer.AddCommand(commandString);
        }

        /// <summary>
        /// Returns its answer to the calling thread directly, unlike the Add... methods.
        /// </summary>
        public bool FileExistsOnLinux(string fileName)
        {
            return m_fileTransfer.FileExistsOnLinux(fileName);
        }

        public void AddCommandScp(string commandString, bool runInBackground, bool suppressLoggingOutput)
        {
            m_fileTransfer.AddCommandScp(commandString, runInBackground, suppressLoggingOutput);
        }

        public void AddSystemCommandScp(string commandString, bool runInBackground)
        {
            m_fileTransfer.AddSystemCommandScp(commandString, runInBackground);
        }

        public void SetTimeDate(DateTime datetime)
        {
            m_fileTransfer.SetTimeDate(datetime);
        }

        /// <summary>
        /// s and code start as empty and 0 and are filled by FileTransfer.UploadKey; both are
        /// logged before any check.
        /// </summary>
        public void UploadKey(byte[] key)
        {
            string s = string.Empty;
            int code = 0;

            m_fileTransfer.UploadKey(key, ref s, ref code);

            SingletonLogger.Logger.Log.Instance.LogMsg("Key upgrade reply: " + s, SingletonLogger.Logger.Log.Level.Information);
            SingletonLogger.Logger.Log.Instance.LogMsg("Key upgrade code: " + code.ToString(), SingletonLogger.Logger.Log.Level.Information);

            // Code 0 counts as success, and the device's text is shown unless silent. Any other
            // code is logged as an error; in silent mode it is thrown as an Exception carrying the
            // device's text, so silent callers must catch it.
            if (code == 0)
            {
                if (!m_silentMode)
                {
                    MessageBox.Show(s);
                }
            }
            else
            {
                SingletonLogger.Logger.Log.Instance.LogMsg("Key upgrade failed. Key upgrade code unknown!", SingletonLogger.Logger.Log.Level.Error);

                if (!m_silentMode)
                {
                    MessageBox.Show("Key upgrade failed. Key upgrade code unknown!");
                }
                else
                {
                    // a silent caller (frmKeyUpload) reports the device's answer itself
                    throw new Exception(s);
                }
            }
        }

        public bool Upgrade340Key(string key, out string status, out string message, out string keyName)
        {
            return m_fileTransfer.Upgrade340Key(key, out status, out message, out keyName);
        }

        public void ClearFiles()
        {
            m_fileTransfer.ClearFiles();
        }

        /// <summary>
        /// SshTransferException is logged and InvalidOperationException is ignored, and in both
        /// cases the thread ends. Other exceptions are not caught here and, on a worker thread, end
        /// the process.
        /// </summary>
        private void WorkerThreadFunction()
        {
            try
            {
                m_fileTransfer.Run();
            }
            catch (SshTransferException ex)
            {
                // nothing above this worker thread would catch a rethrow
                SingletonLogger.Logger.Log.Instance.LogMsg(ex.ToString(), SingletonLogger.Logger.Log.Level.Error);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Does nothing if the worker never started or has already ended.
        /// </summary>
        private void StopThread()
        {
            if ((m_SyncThread != null) && (m_SyncThread.IsAlive))
            {
                // signal the stop event
                m_EventStopThread.Set();

                // wait for the thread's stop event with checking the UI thread
                while (m_SyncThread.IsAlive)
                {
                    ManualResetEvent[] events = { m_EventThreadStopped };

                    // Waits at most 100 ms per pass so the loop can pump messages; the loop also
                    // ends once the thread is no longer alive.
                    if (WaitHandle.WaitAll(events, 100, true))
                        break; // the worker thread exits, quit waiting

                    // Keeps the form responsive while this loop holds the UI thread, which also
                    // lets other UI events run inside it.
                    Application.DoEvents();
                }
            }
        }

        #region DELEGATE METHODEN
        /// <summary>
        /// Shows s in the status label and logs it as information; it touches a control, so it must
        /// run on the UI thread.
        /// </summary>
        public void ProcessInfo(string s)
        {
            lbl_Status.Text = s;
            SingletonLogger.Logger.Log.Instance.LogMsg(s, SingletonLogger.Logger.Log.Level.Information);
        }

        /// <summary>
        /// Value must lie within Minimum and Maximum or the ProgressBar throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void SetupProgressBar(int min, int max, int value)
        {
            progressBarSync.Minimum = min;
            progressBarSync.Maximum = max;
            progressBarSync.Value = value;
        }

        private void UpdateProgressBar(int value)
        {
            progressBarSync.Value = value;
        }

        private void StatusBarText(string s)
        {
            lbl_Status.Text = s;
        }

        /// <summary>
        /// Must run on the UI thread, since it reads the label and closes the form. When p_result
        /// is false, the last status text is shown unless silent, logged as an error and passed to
        /// p_DelegateUpdateStatus if one is set. The form closes either way.
        /// </summary>
        public void ThreadFinished()
        {
            if (!p_result)
            {
                if (!m_silentMode)
                {
                    MessageBox.Show(lbl_Status.Text);
                }

                SingletonLogger.Logger.Log.Instance.LogMsg(lbl_Status.Text, SingletonLogger.Logger.Log.Level.Error);

                if (p_DelegateUpdateStatus != null)
                {
                    p_DelegateUpdateStatus(lbl_Status.Text);
                }
            }

            this.Close();
        }
        #endregion Delegates

        #region Threading

        private void StartThread()
        {
            // Both events are reset so that a stop signal from an earlier run does not end this
            // one at once.
            m_EventStopThread.Reset();
            m_EventThreadStopped.Reset();

            m_SyncThread = new Thread(new ThreadStart(WorkerThreadFunction));
            m_SyncThread.Name = "Synchronisation Thread";
            m_SyncThread.Start();
        }

        /// <summary>
        /// Wenn auf den Abbruch-Button geschossen wird, wird Stoppen-Methode aufgerufen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnStopThread_Click(object sender, EventArgs e)
        {
            StopThread();
        }
        /// <summary>
        /// process CTRL-C
        /// </summary>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Ctrl+C only changes the status text; it does not call StopThread, and the key still
            // goes to the base handler.
            if (keyData == (Keys.Control | Keys.C))
            {
                lbl_Status.Text = "Stopping synchronisation thread";
            }

            return base.ProcessDialogKey(keyData);
        }
        #endregion Threading

        #region Getter/Setter
        /// <summary>
        /// Result of the run, read by ThreadFinished; false by default.
        /// </summary>
        public bool p_result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public DelegateUpdateStatus p_DelegateUpdateStatus
        {
            get { return m_DelegateUpdateStatus; }
            set { m_DelegateUpdateStatus = value; }
        }
        #endregion Getter/Setter

        /// <summary>
        /// Load handler wired in InitializeComponent, so the worker starts when the form first
        /// loads.
        /// </summary>
        private void OnLoad_TransferForm(object sender, EventArgs e)
        {
            StartThread();
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TransferForm));
            this.lbl_Transferring = new System.Windows.Forms.Label();
            this.lbl_Status = new System.Windows.Forms.Label();
            this.progressBarSync = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            resources.ApplyResources(this.lbl_Transferring, "lbl_Transferring");
            this.lbl_Transferring.Name = "lbl_Transferring";
            resources.ApplyResources(this.lbl_Status, "lbl_Status");
            this.lbl_Status.Name = "lbl_Status";
            resources.ApplyResources(this.progressBarSync, "progressBarSync");
            this.progressBarSync.Name = "progressBarSync";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressBarSync);
            this.Controls.Add(this.lbl_Status);
            this.Controls.Add(this.lbl_Transferring);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TransferForm";
            this.Load += new System.EventHandler(this.OnLoad_TransferForm);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Windows Form Designer generated code

        /// <summary>
        /// lbl_Status also supplies the failure text that ThreadFinished shows and logs.
        /// </summary>
        private System.Windows.Forms.Label lbl_Transferring;
        private System.Windows.Forms.Label lbl_Status;
        private System.Windows.Forms.ProgressBar progressBarSync;
    }
}
