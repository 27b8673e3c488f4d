/*
 * Queues tasks for a networked Linux device and runs them in queue order through Run, which
 * reports progress and the final result to a TransferForm. The tasks cover SCP uploads and
 * downloads, remote copies, stopping and starting processes, shell commands and a staged
 * application shutdown. Each task travels one of two paths: a binary request/acknowledge protocol
 * on a TCP socket, built and checked by DigitalMessages, or SSH sessions that the task opens and
 * closes itself. The socket in client is shared state, so OpenConnection must run before any
 * socket method and CloseConnection after it. SetTimeDate, UploadKey, Upgrade340Key and
 * FileExistsOnLinux are called directly rather than queued.
 */
using FSM.DotNetSSH;
using Renci.SshNet;
using Renci.SshNet.Common;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using SingletonLogger.Logger;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace MelviVik.TALLALIN.Synchronisation.Base
{
    /// <summary>
    /// Each instance holds one task queue and one device address; the password is fixed in the
    /// constructor from that address unless Pwd is set afterwards.
    /// </summary>
    class FileTransfer
    {
        /// <summary>
        /// Run polls this without waiting after each task; once it is signalled, the run ends after
        /// the current task with p_result false.
        /// </summary>
        private ManualResetEvent m_EventStop;

        /// <summary>
        /// Set when Run finishes, whether the run succeeded, failed or threw while closing the
        /// socket, so a waiting thread can go on.
        /// </summary>
        private ManualResetEvent m_EventStopped;

        /// <summary>
        /// Attached to the Scp transfer start event; for GARRALIA340 uploads it is invoked once
        /// with the file length before the Renci upload begins.
        /// </summary>
        private FileTransferEvent m_RemoteHostActionStart;

        /// <summary>
        /// Receives per-chunk progress from the Scp transfers and, for GARRALIA340 uploads, from
        /// Renci_client_Uploading.
        /// </summary>
        private FileTransferEvent m_RemoteHostActionProgress;

        /// <summary>
        /// Attached to the Scp end event; the GARRALIA340 upload path never invokes it.
        /// </summary>
        private FileTransferEvent m_RemoteHostActionEnd;

        /// <summary>
        /// Receives p_result, progress text and progress bar updates; the methods reach it through
        /// Invoke.
        /// </summary>
        private TransferForm m_form;

        /// <summary>
        /// Shared 1024-byte receive buffer for every acknowledge read on the socket; each reply is
        /// checked before the next Receive overwrites it.
        /// </summary>
        private byte[] data = new byte[1024];

        /// <summary>
        /// Socket for the message protocol, replaced by each OpenConnection call and usable only
        /// between that call and CloseConnection.
        /// </summary>
        private Socket client;

        /// <summary>
        /// Port of the message protocol; Upgrade340Key connects to port 3492 on its own socket
        /// instead.
        /// </summary>
        private const int REMOTEPORT = 3491;

        /// <summary>
        /// Builds each outgoing protocol message and checks each reply; the code treats any
        /// non-zero return from a Handle method as a failed step.
        /// </summary>
        private DigitalMessages m_tm;

        /// <summary>
        /// Target of both the socket protocol and every SSH session; it is also compared with each
        /// family's address to choose the password and, for uploads, the user.
        /// </summary>
        private string m_ipAddress;

        /// <summary>
        /// Defaults to GARRALIA2xx; the constructor reads it before any setter can run, so an
        /// address that matches no family always gets the GARRALIA2xx password there.
        /// </summary>
        private DeviceFamilyType m_DeviceFamily = DeviceFamilyType.GARRALIA2xx;
        /// <summary>
        /// SSH password for every session except ExecuteSystemCommand, which looks its password up
        /// from the family.
        /// </summary>
        private string m_pwd;

        /// <summary>
        /// Tasks as TransferInfo items, run in insertion order; Run never removes them, so they
        /// stay queued for the next Run until ClearFiles.
        /// </summary>
        private ArrayList m_filelist;

        /// <summary>
        /// Each SSH transfer subscribes the field's current value when it starts, so replacing a
        /// delegate only affects later transfers.
        /// </summary>
        public FileTransferEvent p_RemoteHostActionStart
        {
            get
            {
                return this.m_RemoteHostActionStart;
            }
            set
            {
                this.m_RemoteHostActionStart = value;
            }
        }

        public FileTransferEvent p_RemoteHostActionProgress
        {
            get
            {
                return this.m_RemoteHostActionProgress;
            }
            set
            {
                this.m_RemoteHostActionProgress = value;
            }
        }

        public FileTransferEvent p_RemoteHostActionEnd
        {
            get
            {
                return this.m_RemoteHostActionEnd;
            }
            set
            {
                this.m_RemoteHostActionEnd = value;
            }
        }

        /// <summary>
        /// Changing the family after construction changes the SSH user and the upload branch but
        /// not the password already chosen.
        /// </summary>
        public DeviceFamilyType DeviceFamily
        {
            get { return m_DeviceFamily; }
            set { m_DeviceFamily = value; }
        }

        /// <summary>
        /// The password chosen in the constructor stays as it is when the address changes, unless
        /// Pwd is also set.
        /// </summary>
        public string IpAddress
        {
            get { return m_ipAddress; }
            set { m_ipAddress = value; }
        }

        /// <summary>
        /// Write-only; overrides the password picked in the constructor for every session that
        /// reads m_pwd.
        /// </summary>
        public string Pwd
        {
            set
            {
                this.m_pwd = value;
            }
        }

        /// <summary>
        /// Stores the events and form, creates the message builder and picks the device password;
        /// no connection is opened here.
        /// </summary>
        public FileTransfer(ManualResetEvent eventStop, ManualResetEvent eventStopped, FileTransferEvent remoteHostActionStart, FileTransferEvent remoteHostActionProgress, FileTransferEvent remoteHostActionEnd, TransferForm form, string ipAddress)
        {
            m_EventStop = eventStop;
            m_EventStopped = eventStopped;
            m_RemoteHostActionStart = remoteHostActionStart;
            m_RemoteHostActionProgress = remoteHostActionProgress;
            m_RemoteHostActionEnd = remoteHostActionEnd;
            m_form = form;
            m_tm = new DigitalMessages();
            m_ipAddress = ipAddress;
            // The device password is chosen from the address set for each device family; any other
            // (custom) address takes the password of the default family.
            if (m_ipAddress == Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA340))
            {
                m_pwd = Utils.GetDevicePwd(DeviceFamilyType.GARRALIA340);
            }
            else if (m_ipAddress == Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA2xx))
            {
                m_pwd = Utils.GetDevicePwd(DeviceFamilyType.GARRALIA2xx);
            }
            else if (m_ipAddress == Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA300))
            {
                m_pwd = Utils.GetDevicePwd(DeviceFamilyType.GARRALIA300);
            }
            else
            {
                m_pwd = Utils.GetDevicePwd(m_DeviceFamily);
            }

            m_filelist = new ArrayList();
        }

        //add upload task to transfer list
        public void AddUploadScpFile(string localFile, string remoteFile)
        {
            // Upload tasks go through UploadScpFile, which also sets the remote file to mode 0777
            // after the copy.
            TransferInfo transferinfo = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.UploadScp, false);
            m_filelist.Add(transferinfo);
        }

        //add download task to transfer list
        public void AddDownloadScpFile(string localFile, string remoteFile)
        {
            // Download tasks overwrite localFile through the Scp Get call and are not retried when
            // DownloadScpFile raises SshTransferException.
            TransferInfo transferinfo = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.DownloadScp, false);
            m_filelist.Add(transferinfo);
        }

        //add process task to transfer list
        public void AddProcess(string processName)
        {
            // The process name travels in the local path slot; Run opens the socket before it
            // calls StopProcess for this task.
            TransferInfo transferinfo = new TransferInfo(processName, null, 0, TransferInfo.Direction.Process, false);
            m_filelist.Add(transferinfo);
        }

        //add process task to transfer list
        public void AddProcessScp(string processName)
        {
            // Run stores the result of KillProcess in p_result, so a process that survives the
            // kill stops the whole queue.
            TransferInfo transferinfo = new TransferInfo(processName, null, 0, TransferInfo.Direction.ProcessScp, false);
            m_filelist.Add(transferinfo);
        }

        /// <summary>
        /// Queues the staged shutdown in GARRALIA270Stop; the empty local path is only a
        /// placeholder for the progress text.
        /// </summary>
        public void AddGARRALIA270StopCommand()
        {
            TransferInfo transferinfo = new TransferInfo("", null, 0, TransferInfo.Direction.GARRALIA270Stop, false);
            m_filelist.Add(transferinfo);
        }

        //add command task to transfer list
        public void AddCommand(string commandName)
        {
            // Runs through the socket protocol; Run opens the connection first, and RunCommand
            // only waits for the device's acknowledgements.
            TransferInfo transferinfo = new TransferInfo(commandName, null, 0, TransferInfo.Direction.Command, false);
            m_filelist.Add(transferinfo);
        }

        //add command task to transfer list
        public void AddCommandScp(string commandName, bool runInBackground, bool suppressLoggingOutput)
        {
            // A false result from StartProcess, meaning pidof did not find the process after
            // launch, stops the queue.
            TransferInfo transferinfo = new TransferInfo(commandName, null, 0, TransferInfo.Direction.CommandScp, runInBackground, suppressLoggingOutput);
            m_filelist.Add(transferinfo);
        }

        public void AddSystemCommandScp(string commandName, bool runInBackground)
        {
            // ExecuteSystemCommand ignores the exit status, so this task fails only on an SSH
            // error.
            TransferInfo transferinfo = new TransferInfo(commandName, null, 0, TransferInfo.Direction.SystemCommandScp, runInBackground);
            m_filelist.Add(transferinfo);
        }

        public void AddCopyTask(string localFile, string remoteFile)
        {
            // Both names are sent to the device by CopyFile; nothing is read from the local disk.
            TransferInfo transferinfo = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.Copy, false);
            m_filelist.Add(transferinfo);
        }

        public void AddCopyScpTask(string localFile, string remoteFile)
        {
            // Copies on the device with rm, cp and chmod over SSH; localFile is the source path
            // there, not a file on this machine.
            TransferInfo transferinfo = new TransferInfo(localFile, remoteFile, 0, TransferInfo.Direction.CopyScp, false);
            m_filelist.Add(transferinfo);
        }

        public void ClearFiles()
        {
            // Queued tasks are kept across runs, so this is the only way to keep a later Run from
            // repeating earlier tasks.
            m_filelist.Clear();
        }

        /// <summary>
        /// Runs each queued task, stops at the first one that fails, and always leaves p_result and
        /// m_EventStopped set for the waiting caller; errors are reported and logged rather than
        /// thrown, except a failure to close the socket.
        /// </summary>
        public void Run()
        {
            // Starts true; SSH task results overwrite it and any failure sets it false, and that
            // value is what the form reads at the end.
            m_form.p_result = true;
            try
            {
                Log.Instance.LogMsg(String.Format("{0} actions in this Run() session.", m_filelist.Count), Log.Level.Info);
                foreach (TransferInfo nfo in m_filelist)
                {
                    // The loop runs exactly once per task: testCase starts at 99999 and the
                    // condition fails at 100000, so iCount is always 1 in the log line.
                    int startTestCase = 100000;
                    int endTestCase = startTestCase - 1;

                    int iCount = 0;

                    for (int testCase = endTestCase; testCase < startTestCase; testCase++)
                    {
                        iCount++;
                        bool bTransferSucceed = false;
                        int iTransferAttempt = 0;

                        // Up to three attempts per task; only an exception leaves bTransferSucceed
                        // false and loops again, so two socket errors followed by a success use
                        // attempts 1 to 3.
                        while (!bTransferSucceed && iTransferAttempt < 3)
                        {
                            iTransferAttempt++;


                            try
                            {
                                Log.Instance.LogMsg(String.Format("Transfer test #{0} of file {1}.", iCount, nfo.p_remotePath), Log.Level.Info);
                                Log.Instance.LogMsg(String.Format("Transfer attempt #{0} of file {1}.", iTransferAttempt, nfo.p_remotePath), Log.Level.Info);
                                // Socket-protocol tasks open their connection here, inside the
                                // try, so a connection failure goes through the retry handling;
                                // SSH tasks open their sessions inside the called method. Upload
                                // and download tasks leave p_result unchanged.
                                switch (nfo.p_direction)
                                {
                                    case TransferInfo.Direction.DownloadScp:
                                        ReportProcessInfo(string.Format("downloading remote file {0} to locale file {1}", nfo.p_remotePath, nfo.p_localPath));
                                        DownloadScpFile(nfo.p_localPath, nfo.p_remotePath);
                                        break;
                                    case TransferInfo.Direction.UploadScp:
                                        ReportProcessInfo(string.Format("uploading local file {0} to remote file {1}", nfo.p_localPath, nfo.p_remotePath));
                                        UploadScpFile(nfo.p_localPath, nfo.p_remotePath);
                                        break;
                                    case TransferInfo.Direction.Process:
                                        OpenConnection(m_ipAddress);
                                        ReportProcessInfo(string.Format("stopping proces {0}", nfo.p_localPath));
                                        StopProcess(nfo.p_localPath);
                                        break;
                                    case TransferInfo.Direction.ProcessScp:
                                        ReportProcessInfo(string.Format("stopping proces {0}", nfo.p_localPath));
                                        m_form.p_result = KillProcess(nfo.p_localPath);
                                        break;
                                    case TransferInfo.Direction.GARRALIA270Stop:
                                        ReportProcessInfo("stopping TALLALIN");
                                        m_form.p_result = GARRALIA270Stop();
                                        break;
                                    case TransferInfo.Direction.Copy:
                                        OpenConnection(m_ipAddress);
                                        ReportProcessInfo(string.Format("copy file {0} to {1}", nfo.p_localPath, nfo.p_remotePath));
                                        CopyFile(nfo.p_localPath, nfo.p_remotePath);
                                        break;
                                    case TransferInfo.Direction.CopyScp:
                                        ReportProcessInfo(string.Format("copy file {0} to {1}", nfo.p_localPath, nfo.p_remotePath));
                                        CopyScpFile(nfo.p_localPath, nfo.p_remotePath);
                                        break;
                                    case TransferInfo.Direction.Command:
                                        OpenConnection(m_ipAddress);
                                        ReportProcessInfo(string.Format("running command {0}", nfo.p_localPath));
                                        RunCommand(nfo.p_localPath);
                                        break;
                                    case TransferInfo.Direction.CommandScp:
                                        ReportProcessInfo(string.Format("running command {0}", nfo.p_localPath));
                                        m_form.p_result = StartProcess(nfo.p_localPath, nfo.p_runInBackground, nfo.p_suppressLoggingOutput);
                                        break;
                                    case TransferInfo.Direction.SystemCommandScp:
                                        ReportProcessInfo(string.Format("running command {0}", nfo.p_localPath));
                                        m_form.p_result = ExecuteSystemCommand(nfo.p_localPath, nfo.p_runInBackground);
                                        break;
                                }
                                // A stop request fails the run, so the queue stops after this
                                // task.
                                if (m_EventStop.WaitOne(0, true))
                                {
                                    ReportProcessInfo("User request to cancel transfer.");
                                    m_form.p_result = false;
                                }
                                // A false result from KillProcess, GARRALIA270Stop, StartProcess
                                // or ExecuteSystemCommand, or a stop request, ends this task
                                // immediately with no retry, because only exceptions lead to
                                // another attempt.
                                if (!m_form.p_result)
                                    break;

                                bTransferSucceed = true;
                            }
                            catch (SshTransferException ex)
                            {
                                // SshTransferException is rethrown at once with the same message;
                                // DownloadScpFile raises it for a failed Scp transfer, while
                                // UploadScpFile rewraps SSH errors as plain Exception and so gets
                                // retried.
                                iTransferAttempt = 3;
                                throw new SshTransferException(ex.Message);
                            }
                            catch (Exception exception)
                            {
                                // Other errors are retried; a failed OpenConnection carries the
                                // "Could not connect to TALLALIN" prefix, which jumps straight to
                                // the third attempt so an unreachable device is not tried again.
                                ReportProcessInfo("Socket error");
                                Log.Instance.LogMsg(String.Format("File Transfer attempt #{0} error: ", iTransferAttempt) + exception.Message, Log.Level.Error);
                                if (exception.Message.StartsWith("Could not connect to TALLALIN"))
                                {
                                    iTransferAttempt = 3;
                                }
                                // After the last attempt the error goes to the outer catch, and
                                // only its message is kept.
                                if (iTransferAttempt == 3)
                                {
                                    throw new Exception(exception.Message);
                                }
                            }
                            finally
                            {
                                // Closing after every attempt, successful or not, means each retry
                                // and each socket task starts with a new connection from
                                // OpenConnection.
                                CloseConnection();
                            }

                        }
                    }
                    // A failed task ends the whole queue, and later tasks are not attempted.
                    if (!m_form.p_result)
                    {
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any error that got past the retries ends up here and becomes p_result false
                // instead of being thrown to the caller.
                ReportProcessInfo(exception.Message);
                m_form.p_result = false;
                Log.Instance.LogMsg("File Transfer error: " + exception.Message, Log.Level.Error);
            }
            finally
            {
                // A failure to close is the one error Run throws; even then the inner finally
                // still notifies the form and sets m_EventStopped.
                try
                {
                    CloseConnection();
                }
                catch (Exception ex)
                {
                    ReportProcessInfo(ex.Message);
                    m_EventStopped.Set();
                    m_form.p_result = false;

                    throw new Exception(ex.Message);
                }
                finally
                {
                    // ThreadFinished is invoked only when Run is not on the form's thread.
                    if (m_form.InvokeRequired == true)
                    {
                        m_form.Invoke(new DelegateThreadFinished(m_form.ThreadFinished));
                    }
                    m_EventStopped.Set();
                }

            }

        }
        /// <summary>
        /// Opens a new TCP connection to port 3491 and stores it in client for the socket-protocol
        /// methods. When the endpoint refuses or cannot be reached, it closes the socket and throws
        /// with the message prefix that Run checks to stop retrying. IPAddress.Parse needs a
        /// literal address, and its FormatException is not caught here.
        /// </summary>
        private void OpenConnection(string ipAddress)
        {
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            Log.Instance.LogMsg(String.Format("Connecting.."), Log.Level.Info);
            try
            {
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(ipAddress), REMOTEPORT);
                client.Connect(remoteEP);
                Log.Instance.LogMsg(String.Format("Connected to TALLALIN."), Log.Level.Info);
            }
            catch (SocketException ex)
            {
                client.Close();
                throw new Exception("Could not connect to TALLALIN:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Disconnects if the socket is still connected, then closes it; a null client means no
        /// connection was ever opened and is ignored. Disconnect errors are only logged, while a
        /// SocketException from Close becomes a plain Exception.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                if (client == null)
                {
                    return;
                }
                if (client.Connected)
                {
                    Log.Instance.LogMsg(String.Format("Client still connected, disconnecting."), Log.Level.Info);
                    try
                    {
                        client.Disconnect(false);
                    }
                    catch (SocketException e)
                    {
                        Log.Instance.LogMsg(String.Format("Failed to Disconnect." + e.Message), Log.Level.Info);
                        Log.Instance.LogMsg(String.Format("Failed to Disconnect. Error code = " + e.ErrorCode), Log.Level.Info);
                        Log.Instance.LogMsg(String.Format("Failed to Disconnect. Native error code = " + e.NativeErrorCode), Log.Level.Info);
                        Log.Instance.LogMsg(String.Format("Failed to Disconnect. Socket error code = " + e.SocketErrorCode), Log.Level.Info);
                    }
                    catch (Exception ex)
                    {
                        Log.Instance.LogMsg(String.Format("Failed to Disconnect." + ex.Message), Log.Level.Info);
                        client.Close();
                    }
                }
                // Close runs in both cases, after a Disconnect or when the socket was no longer
                // connected.
                Log.Instance.LogMsg(String.Format("Closing connection."), Log.Level.Info);
                client.Close();
            }
            catch (SocketException ex)
            {
                Log.Instance.LogMsg("Could not close connection:\r\n" + ex.Message, Log.Level.Error);
                throw new Exception("Could not close connection:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Sends a local file over the socket protocol in four steps: upload request, remote file
        /// name, file size, then the raw bytes in chunks of up to 1024. Each of the first three
        /// must be acknowledged or an Exception is thrown. It needs an open connection. The brief
        /// open and close at the start only checks that the file can be opened, turning load and
        /// not-found errors into messages.
        /// </summary>
        private void UploadFile(string localFile, string remoteFile)
        {
            byte[] message = new byte[100];
            // Each acknowledge must arrive within 100 ms, or Receive raises a SocketException.
            client.ReceiveTimeout = 100;
            int messageLength;
            int bytes;
            string msg;
            Stream localstream;
            try
            {
                localstream = System.IO.File.Open(localFile, System.IO.FileMode.Open);
            }
            catch (FileLoadException ex)
            {
                throw new Exception("File load exception: " + ex.Message);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw new Exception("File not found error: " + ex.Message);
            }
            localstream.Close();
            try
            {
                ReportProcessInfo("Sending request to upload " + localFile);
                m_tm.CreateFileUploadMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    // A SocketException here, such as the 100 ms timeout, is reported as a missing
                    // upload acknowledgement.
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    msg = "No file upload ack message received ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg + ex.Message);
                }
                if (m_tm.HandleFileUploadAckMessage(data, bytes) != 0)
                {
                    msg = "No file upload ack message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                m_tm.CreateFileNameAckMessage(remoteFile, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                // This Receive is not wrapped, so a timeout here reaches the outer catch and
                // becomes a plain Exception.
                bytes = client.Receive(data, SocketFlags.None);
                // Zero bytes means the peer closed the connection before replying.
                if (bytes < 1)
                {
                    msg = "socket error/closed when waiting for FileNameAckMessage ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleFileNameAckMessage(data, bytes) != 0)
                {
                    msg = "No file name ack message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                long filelength;
                // Also returns the file length, which both bounds the send loop and sizes the
                // progress bar.
                m_tm.CreateFileSizeMessage(localFile, ref message, out messageLength, out filelength);
                client.Send(message, messageLength, SocketFlags.None);
                bytes = client.Receive(data, SocketFlags.None);
                if (m_tm.HandleFileSizeAckMessage(data, bytes) != 0)
                {
                    msg = "No file size ack message";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                msg = "sending file..";
                ReportProcessInfo(msg);
                int sentbytes = 0;
                byte[] transferbuffer = new byte[1024];
                string oldmsg = null;
                m_form.Invoke(m_form.m_DelegateSetupProgressBar, 0, (int)filelength, 0);
                try
                {
                    localstream = System.IO.File.Open(localFile, System.IO.FileMode.Open);
                    // The loop ends once sentbytes reaches the length announced in the size
                    // message.
                    while (sentbytes < filelength)
                    {
                        int n;
                        n = localstream.Read(transferbuffer, 0, transferbuffer.Length);
                        client.Send(transferbuffer, n, SocketFlags.None);
                        sentbytes = sentbytes + n;
                        // The percentage is truncated: for a 3000-byte file the chunks give 1024 →
                        // 34%, 2048 → 68% and 3000 → 100%.
                        msg = ((int)((double)sentbytes / filelength * 100)).ToString() + "% uploaded";

                        // The form is updated only when the percent text changes, so there are at
                        // most 101 updates per file.
                        if (msg != oldmsg)
                        {
                            m_form.Invoke(m_form.m_DelegateProcessInfo, msg);
                            m_form.Invoke(m_form.m_DelegateUpdateProgressBar, sentbytes);
                        }
                        oldmsg = msg;
                    }
                }
                catch (Exception exc)
                {
                    msg = "A Exception occured in transfer" + exc.Message;
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                finally
                {
                    if (localstream != null)
                    {
                        localstream.Close();
                    }
                }
                msg = "File synchronisation completed.";
                ReportProcessInfo(msg);
            }
            catch (SocketException exe)
            {
                throw new Exception(exe.Message);
            }
        }
        /// <summary>
        /// Copies a local file to the device over SCP, then runs chmod 0777 on it in a separate SSH
        /// exec session and throws with the stderr text if that command exits non-zero.
        /// </summary>
        private void UploadScpFile(string localFile, string remoteFile)
        {
            SshTransferProtocolBase scp = null;
            try
            {
                String host = m_ipAddress;
                string user;
                // The GARRALIA300 address always logs in as pi, whatever m_DeviceFamily says;
                // other addresses use the family's user.
                if (m_ipAddress == Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA300))
                {
                    user = "pi";
                }
                else
                {
                    user = Utils.GetDeviceUser(m_DeviceFamily);
                }
                String passwd = m_pwd;

                // GARRALIA340 uploads use the Renci ScpClient with a 3-second operation timeout
                // and report progress through Renci_client_Uploading; every other family uses the
                // Scp class, whose events are wired straight to the task's delegates.
                if (m_DeviceFamily == DeviceFamilyType.GARRALIA340)
                {
                    var fileInfo = new FileInfo(localFile);
                    // This local client hides the socket field of the same name inside this block.
                    var client = new ScpClient(host, user, passwd);
                    client.Uploading += Renci_client_Uploading;
                    client.OperationTimeout = TimeSpan.FromMilliseconds(3000);
                    // Start is reported with the total size and zero progress before connecting.
                    m_RemoteHostActionStart?.Invoke("", "", 0, (int)fileInfo.Length, "");

                    client.Connect();
                    client.Upload(fileInfo, remoteFile);
                    client.Disconnect();
                }
                else
                {
                    scp = new Scp(host, user);
                    scp.Password = passwd;
                    scp.OnTransferStart += m_RemoteHostActionStart;
                    scp.OnTransferProgress += m_RemoteHostActionProgress;
                    scp.OnTransferEnd += m_RemoteHostActionEnd;
                    scp.Connect();
                    scp.Put(localFile, remoteFile);
                }

                // The remote path is single-quoted so that spaces or quotes in it stay one
                // argument.
                String command = "chmod 0777 " + ShellQuote(remoteFile);
                var exe = new SshExec(host, user);
                exe.Password = passwd;
                exe.Connect();
                String output = string.Empty;
                String err = string.Empty;
                int exitStatus = exe.RunCommand(command, ref output, ref err);
                exe.Close();
                if (exitStatus != 0)
                {
                    throw new Exception(err);
                }
            }
            catch (Exception exe)
            {
                // Every error, SshTransferException included, becomes a plain Exception with the
                // same message, so Run retries failed uploads.
                throw new Exception(exe.Message);
            }
            finally
            {
                if (scp != null)
                {
                    scp.Close();
                    scp = null;
                }
            }
        }
        /// <summary>
        /// Forwards Renci upload progress in the same shape as the Scp progress event, with the
        /// file name in both name slots and the byte counts cast to int.
        /// </summary>
        private void Renci_client_Uploading(object sender, ScpUploadEventArgs e)
        {
            m_RemoteHostActionProgress?.Invoke(e.Filename, e.Filename, (int)e.Uploaded, (int)e.Size, string.Empty);
        }
        /// <summary>
        /// Receives a remote file over the socket protocol: download request, remote file name, a
        /// size request that returns the length, then a start message, after which the bytes
        /// arrive. Any existing localFile is deleted first, so a failed download leaves a partial
        /// or empty file in its place. It needs an open connection.
        /// </summary>
        private void DownloadFile(string localFile, string remoteFile)
        {
            byte[] message = new byte[100];
            // 500 ms per Receive, for the acknowledgements and for each data chunk alike; a longer
            // gap in the stream fails the download.
            client.ReceiveTimeout = 500;
            int messageLength;
            int bytes;
            string msg;
            Stream localstream = null;
            try
            {
                if (System.IO.File.Exists(localFile))
                {
                    System.IO.File.Delete(localFile);
                }
                localstream = System.IO.File.Create(localFile);
            }
            catch (Exception ex)
            {
                if (localstream != null)
                {
                    localstream.Close();
                }
                msg = "A Exception occured trying to create file " + localFile + "\r\n" + ex.Message;
                ReportProcessInfo(msg);
                throw new Exception(msg);
            }
            try
            {
                ReportProcessInfo("Sending request to download " + localFile);

                m_tm.CreateDownloadFileMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    msg = "No file download ack message received. " + ex.Message;
                    ReportProcessInfo(localFile + msg);
                    throw new Exception(localFile + msg);
                }
                if (m_tm.HandleDownloadFileAckMessage(data, bytes) != 0)
                {
                    msg = "No file download ack message";
                    ReportProcessInfo(localFile + msg);
                    throw new Exception(localFile + msg);
                }
                m_tm.CreateDownloadFileNameMessage(remoteFile, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                // Unlike the first reply, this Receive is not wrapped, so a timeout surfaces
                // through the outer SocketException catch as "socket exception".
                bytes = client.Receive(data, SocketFlags.None);
                if (bytes < 1)
                {
                    msg = "socket error/closed\r\n";
                    throw new Exception(localFile + msg);
                }
                if (m_tm.HandleDownloadFileNameReplyMessage(data, bytes) != 0)
                {
                    msg = "No file name ack message";
                    ReportProcessInfo(localFile + msg);
                    throw new Exception(localFile + msg);
                }
                int filelength;
                filelength = 0;
                m_tm.CreateDownloadFileSizeRequestMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                bytes = client.Receive(data, SocketFlags.None);
                if (bytes < 1)
                {
                    msg = "socket error/closed\r\n";
                    throw new Exception(localFile + msg);
                }
                if (m_tm.HandleDownloadFileSizeReplyMessage(data, bytes, out filelength) != 0)
                {
                    msg = "No file size ack message";
                    ReportProcessInfo(localFile + msg);
                    throw new Exception(localFile + msg);
                }

                int receivedBytes = 0;
                byte[] transferbuffer = new byte[1024];
                string oldmsg = null;
                // With a zero file length the receive loop is skipped and the length check after
                // it passes, leaving an empty local file.
                m_form.Invoke(m_form.m_DelegateSetupProgressBar, 0, filelength, 0);
                m_tm.CreateDownloadStartTransferMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    while (receivedBytes < filelength)
                    {
                        // Reads up to 1024 bytes at a time; chunks may be shorter, so only the
                        // returned count is written and counted.
                        bytes = client.Receive(transferbuffer, SocketFlags.None);
                        if (bytes < 1)
                        {
                            msg = "socket error/closed\r\n";
                            throw new Exception(localFile + msg);
                        }
                        localstream.Write(transferbuffer, 0, bytes);
                        receivedBytes = receivedBytes + bytes;
                        msg = ((int)((double)receivedBytes / filelength * 100)).ToString() + "% downloaded";

                        if (msg != oldmsg)
                        {
                            m_form.Invoke(m_form.m_DelegateProcessInfo, msg);
                            m_form.Invoke(m_form.m_DelegateUpdateProgressBar, receivedBytes);
                        }
                        oldmsg = msg;
                    }
                    // The loop exits as soon as receivedBytes reaches filelength, so this only fires
                    // if the last chunk carried more bytes than expected.
                    if (receivedBytes != filelength)
                    {
                        throw new Exception(string.Format("Did not receive correct number of bytes (received {0}, expected {1}", receivedBytes, filelength));
                    }
                }
                catch (Exception ex)
                {
                    msg = "A Exception occured in transfer" + ex.ToString() + "\r\n";
                    ReportProcessInfo(localFile + msg);
                    throw new Exception(localFile + msg);
                }
                finally
                {
                    if (localstream != null)
                    {
                        localstream.Close();
                    }
                }
                msg = "received file successfully.";
                ReportProcessInfo(msg);

            }
            catch (SocketException ex1)
            {
                Log.Instance.LogMsg("socket exception: " + ex1.Message, Log.Level.Error);
                throw new Exception("socket exception: " + ex1.Message);
            }
            finally
            {
                if (localstream != null)
                {
                    localstream.Close();
                }
            }
        }
        /// <summary>
        /// Fetches a file with the Scp class, using the family's user for every address (no pi
        /// override as in UploadScpFile) and the task's progress delegates.
        /// </summary>
        private void DownloadScpFile(string localFile, string remoteFile)
        {
            SshTransferProtocolBase scp = null;
            try
            {
                String host = m_ipAddress;
                string user = Utils.GetDeviceUser(m_DeviceFamily);
                String passwd = m_pwd;
                scp = new Scp(host, user);
                scp.Password = passwd;
                scp.OnTransferStart += m_RemoteHostActionStart;
                scp.OnTransferProgress += m_RemoteHostActionProgress;
                scp.OnTransferEnd += m_RemoteHostActionEnd;

                scp.Connect();
                scp.Get(remoteFile, localFile);

            }
            catch (SshTransferException)
            {
                // A failed Scp transfer becomes an SshTransferException that asks the user to
                // reboot, and Run rethrows it without retrying. The device name shown is
                // GARRALIA340 only for that family's address and GARRALIA2XX for any other.
                string device = this.m_ipAddress == Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA340) ? "GARRALIA340" : "GARRALIA2XX";
                throw new SshTransferException("Unable to find device information in the " + device + ".\nReboot the device and retry the operation.");
            }
            catch (Exception exe)
            {
                // Other errors lose their type here, so Run treats them as retryable.
                throw new Exception(exe.Message);
            }
            finally
            {
                if (scp != null)
                {
                    scp.Close();
                    scp = null;
                }
            }
        }

        /// <summary>
        /// Asks the device over the socket protocol to stop a process. A status request comes
        /// first, and a non-zero reply is read as "not running" and throws; then a stop message
        /// must be acknowledged. It needs an open connection, which Run opens for Process tasks.
        /// </summary>
        public void StopProcess(string processname)
        {
            byte[] message = new byte[100];
            // Each acknowledge must arrive within 100 ms.
            client.ReceiveTimeout = 100;
            try
            {
                ReportProcessInfo("Sending request to process status.");
                int messageLength;
                m_tm.CreateProcessRequestMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                int bytes;
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No process status request ack message received. " + ex.Message;
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleProcessRequestAckMessage(data, bytes) != 0)
                {
                    string msg = "No process status request ack message, process does not run.";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                ReportProcessInfo("Sending request to stop process.");
                m_tm.CreateProcessStopMessage(processname, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No process request ack message received. " + ex.Message;
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleProcessStopAckMessage(data, bytes) != 0)
                {
                    string msg = "No process stop request ack message, process not stopped.";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
            }
            catch (SocketException ex)
            {
                Log.Instance.LogMsg("socket exception: " + ex.Message, Log.Level.Error);
                throw new Exception("socket exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Signals the lowest-numbered PID of processName through an interactive shell, then polls
        /// pidof over a second exec session until the process is gone. Returns true at once if
        /// pidof finds nothing, and false if the process still runs after ten checks.
        /// </summary>
        private bool KillProcess(string processName)
        {
            SshShell shell = null;
            SshExec exe = null;
            bool killed = false;
            string stdOut = string.Empty;
            string stdErr = string.Empty;
            string passwd = m_pwd;
            string user = Utils.GetDeviceUser(m_DeviceFamily);

            try
            {
                String command = string.Empty;
                String host = m_ipAddress;

                // Two sessions: the shell carries the kill, and the exec session runs pidof and
                // returns its exit status.
                shell = new SshShell(host, user);
                shell.Password = passwd;
                shell.Connect();
                System.Threading.Thread.Sleep(500);

                exe = new SshExec(host, user);
                exe.Password = passwd;
                exe.Connect();
                
                stdOut = string.Empty;
                stdErr = string.Empty;
                // The same quoted pidof command is reused for every check below.
                command = "pidof " + ShellQuote(processName);
                int exitStatus = exe.RunCommand(command, ref stdOut, ref stdErr);
                stdOut = stdOut.Replace("\n", "");
                // pidof exits 1 when no process matches, so there is nothing to kill and the task
                // succeeds.
                if (exitStatus == 1)
                {
                    killed = true;
                    return killed;
                }

                // pidof prints PIDs separated by spaces; "812 640" sorts as integers to 640, so
                // only that PID is signalled. Output that is not numeric makes int.Parse throw,
                // and the error is rethrown as a plain Exception.
                string[] results = stdOut.Split(' ');
                if (results.Length > 0)
                {

                    string res = results.OrderBy(str => int.Parse(str)).First();

                    // garralia270app gets SIGQUIT (3); every other process gets SIGINT (2).
                    if (processName == "garralia270app")
                    {
                        shell.WriteLine("kill -3 " + res);
                        shell.WriteLine("\n"); //execute a blank line avoid command in the buffer of the shell
                    }
                    else
                    {
                        shell.WriteLine("kill -2 " + res);
                        shell.WriteLine("\n"); //execute a blank line avoid command in the buffer of the shell
                    }

                    // Up to 10 checks 500 ms apart, about 5 seconds, before giving up with false.
                    for (int i = 0; i < 10; i++)
                    {
                        System.Threading.Thread.Sleep(500);
                        stdOut = string.Empty;
                        stdErr = string.Empty;
                        exitStatus = exe.RunCommand(command, ref stdOut, ref stdErr);
                        stdOut = stdOut.Replace("\n", "");
                        if (exitStatus == 1)
                        {
                            killed = true;
                            return killed;
                        }
                    }
                }

                return killed;
            }
            catch (Exception exe1)
            {
                throw new Exception(exe1.Message);
            }
            finally
            {
                // The outcome is logged even when an exception is thrown.
                Log.Instance.LogMsg("Kill = " + killed.ToString(), Log.Level.Info);
                if (exe != null)
                {
                    exe.Close();
                    exe = null;
                }
                if (shell != null)
                {
                    shell.Close();
                    shell = null;
                }
            }
        }
        /// <summary>
        /// Stops garralia270app as root in up to two rounds, each trying the /sbin/garralia270stop
        /// script first and SIGQUIT second, and returns whether pidof finally finds no process.
        /// method and numberOfAttempts record how it ended for the log.
        /// </summary>
        private bool GARRALIA270Stop()
        {
            string passwd = m_pwd;
            string host = m_ipAddress;
            int numberOfAttempts = 0;
            SshExec exe = null;
            bool stopped = false;
            string stdOut = string.Empty;
            string stdErr = string.Empty;
            string method = string.Empty;
            string pid = string.Empty;

            try
            {
                // Logs in as root whatever the family's user is, with m_pwd as the password.
                exe = new SshExec(host, "root");
                exe.Password = passwd;
                exe.Connect();

                numberOfAttempts = 1;
                while (numberOfAttempts <= 2)
                {
                    //if pidof no result TALLALIN not running else tallalin_stop command will enter the app
                    stdOut = string.Empty;
                    stdErr = string.Empty;
                    int exitStatus = exe.RunCommand("pidof garralia270app", ref stdOut, ref stdErr);
                    stdOut = stdOut.Replace("\n", "");
                    // Exit 1 means no process. In the second round, method may already hold the
                    // multi-process kill label, and that label is kept.
                    if (exitStatus == 1)
                    {
                        stopped = true;
                        if(method == string.Empty)
                        {
                            method = "not running";
                        }
                        break;
                    }

                    //try garralia270stop command
                    stdOut = string.Empty;
                    stdErr = string.Empty;

                    // Its exit status is ignored; only the pidof check one second later decides.
                    exe.RunCommand("/sbin/garralia270stop", ref stdOut, ref stdErr);

                    Thread.Sleep(1000);

                    //if pidof no result TALLALIN is stopped else tallalin_stop command will enter the app (or fail) we go the kill route
                    stdOut = string.Empty;
                    stdErr = string.Empty;
                   
                    exitStatus = exe.RunCommand("pidof garralia270app", ref stdOut, ref stdErr);
                    stdOut = stdOut.Replace("\n", "");
                    if (exitStatus == 1)
                    {
                        stopped = true;
                        method = "garralia270stop";
                        break;
                    }

                    //check wheater there are more then 1 processes
                    string[] results = stdOut.Split(' ');
                    // One PID: send it SIGQUIT, then poll every 250 ms for up to 120 checks, which
                    // is 30 seconds, before moving to the next round.
                    if(results.Length == 1)
                    {
                        //this means there is one garralia270app process runnung
                        pid = stdOut;
                        stdOut = string.Empty;
                        stdErr = string.Empty;

                        exe.RunCommand("kill -3 " + pid, ref stdOut, ref stdErr);

                        for (int i = 1; i <= 120; i++)
                        {
                            Thread.Sleep(250);

                            stdOut = string.Empty;
                            stdErr = string.Empty;

                            exitStatus = exe.RunCommand("pidof garralia270app", ref stdOut, ref stdErr);
                            pid = stdOut.Replace("\n", "");
                            // Stopped needs both the "no match" exit status and empty output.
                            if (exitStatus == 1 && pid == string.Empty)
                            {
                                stopped = true;
                                method = "clean kill (1 proc)";
                                break;
                            }
                        }
                        if (stopped)
                        {
                            break;
                        }
                    }
                    else
                    {
                        //this means there is more then 1 garralia270app process runnung
                        var results1 = results.OrderBy(str => int.Parse(str));
                        
                        //start kill all garralia270app
                        foreach (var v in results1)
                        {
                            // Several PIDs: each gets SIGQUIT in ascending order with no waiting
                            // here; the next round's first pidof check sees whether they are gone,
                            // and after round two the method returns false without another check.
                            stdOut = string.Empty;
                            stdErr = string.Empty;

                            // Three PIDs give the label "clean kill (3 proc)".
                            method = "clean kill (" + results1.Count().ToString() + " proc)";
                            exe.RunCommand("kill -3 " + v, ref stdOut, ref stdErr);
                        }
                    }

                    Thread.Sleep(250);
                    numberOfAttempts++;
                }

                return stopped;
            }
            catch (Exception exe1)
            {
                throw new Exception(exe1.Message);
            }
            finally
            {
                // numberOfAttempts reads 3 when both rounds ran without success, because it is
                // incremented after each round.
                Log.Instance.LogMsg("TALLALIN stopped = " + stopped.ToString() +" (method: " + method + ", tries: " + numberOfAttempts.ToString() + ")", Log.Level.Info);
                if (exe != null)
                {
                    exe.Close();
                    exe = null;
                }
            }
        }
        /// <summary>
        /// Tests over SSH whether fileName is a regular file on the device and returns true only
        /// for exit status 0 of the shell test, so directories and missing paths both give false.
        /// It opens its own sessions and does not need OpenConnection.
        /// </summary>
        public bool FileExistsOnLinux(string fileName)
        {
            SshShell shell = null;
            SshExec exe = null;
            bool fileExists = false;
            string stdOut = string.Empty;
            string stdErr = string.Empty;
            string passwd = m_pwd;
            string user = Utils.GetDeviceUser(m_DeviceFamily);

            try
            {
                string command = string.Empty;
                String host = m_ipAddress;

                shell = new SshShell(host, user);
                shell.Password = passwd;
                shell.Connect();
                System.Threading.Thread.Sleep(500);

                exe = new SshExec(host, user);
                exe.Password = passwd;
                exe.Connect();


                stdOut = string.Empty;
                stdErr = string.Empty;
                // ShellQuote keeps a path with spaces or quotes as a single argument to the test.
                command = "[ -f " + ShellQuote(fileName) + " ] && exit 0 || exit 1";
                int exitStatus = exe.RunCommand(command, ref stdOut, ref stdErr);
                stdOut = stdOut.Replace("\n", "");
                if (exitStatus == 0)
                {
                    fileExists = true;
                }
                return fileExists;

            }
            catch (Exception exe1)
            {
                throw new Exception(exe1.Message);
            }
            finally
            {
                if (exe != null)
                {
                    exe.Close();
                    exe = null;
                }
                if (shell != null)
                {
                    shell.Close();
                    shell = null;
                }
            }
        }

        /// <summary>
        /// Asks the device to copy sourceName to targetName over the socket protocol in four
        /// acknowledged steps: copy request, source name, target name, copy command. It needs an
        /// open connection, which Run opens for Copy tasks.
        /// </summary>
        public void CopyFile(string sourceName, string targetName)
        {
            byte[] message = new byte[100];
            client.ReceiveTimeout = 100;
            try
            {
                int messageLength;
                m_tm.CreateFileCopyMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                int bytes;
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No file copy ack message received: " + ex.Message;
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleFileCopyAckMessage(data, bytes) != 0)
                {
                    string msg = "No file copy ack message";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                m_tm.CreateSourceFileMessage(sourceName, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No file copy ack message received: " + ex.Message;
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleSourceFileAckMessage(data, bytes) != 0)
                {
                    string msg = "No file copy ack message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                m_tm.CreateTargetFileMessage(targetName, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No file copy ack message received: " + ex.Message;
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleTargetFileAckMessage(data, bytes) != 0)
                {
                    string msg = "No file copy ack message";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                ReportProcessInfo("Waiting for file copy acknowledgement");
                // The final acknowledge may take up to 5 seconds, compared with the 100 ms allowed
                // for the earlier steps.
                client.ReceiveTimeout = 5000;
                m_tm.CreateCopyCmdMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No file copy cmd ack message received: " + ex.Message;
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                int copycmdmessagestatus;
                // A non-zero status from the copy command is put into the message, so the device's
                // error code appears in Run's log.
                if ((copycmdmessagestatus = m_tm.HandleCopyCmdAckMessage(data, bytes)) != 0)
                {
                    string msg = "Copy cmd ack message error " + copycmdmessagestatus.ToString();
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                ReportProcessInfo("File copied.");
                // Leaves the receive timeout at 1000 ms on this socket.
                client.ReceiveTimeout = 1000;
            }
            catch (SocketException ex)
            {
                ReportProcessInfo(ex.Message);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Copies a file on the device itself over SSH: it removes the target, copies the source
        /// onto it, then sets mode 0777 in a second session.
        /// </summary>
        public void CopyScpFile(string sourceName, string targetName)
        {
            SshExec exe = null;
            try
            {
                String remove_command = "rm " + ShellQuote(targetName);
                String copy_command = "cp " + ShellQuote(sourceName) + " " + ShellQuote(targetName);
                String host = m_ipAddress;
                String user = Utils.GetDeviceUser(m_DeviceFamily);
                String passwd = m_pwd;

                exe = new SshExec(host, user);
                exe.Password = passwd;
                exe.Connect();
                String output = string.Empty;
                String err = string.Empty;
                // The rm result is ignored, so a target that does not yet exist is fine.
                exe.RunCommand(remove_command, ref output, ref err);

                output = string.Empty;
                err = string.Empty;
                int exitStatus = exe.RunCommand(copy_command, ref output, ref err);
                exe.Close();
                // A failed cp throws with its stderr text, and chmod is not attempted.
                if (exitStatus != 0)
                {
                    throw new Exception(err);
                }

                String chmod_command = "chmod 0777 " + ShellQuote(targetName);
                // A new session is opened for chmod because the first one was closed just above.
                exe = new SshExec(host, user);
                exe.Password = passwd;
                exe.Connect();
                output = string.Empty;
                err = string.Empty;
                int exitStatus2 = exe.RunCommand(chmod_command, ref output, ref err);
                exe.Close();
                if (exitStatus2 != 0)
                {
                    throw new Exception(err);
                }
            }
            catch (Exception exe1)
            {
                ReportProcessInfo(exe1.Message);
                throw new Exception(exe1.Message);
            }
            finally
            {
                if (exe != null)
                {
                    exe.Close();
                    exe = null;
                }
            }
        }


        /// <summary>
        /// Sends a command over the socket protocol after a request/acknowledge step and waits only
        /// for the device to acknowledge it; no output or exit status comes back. It needs an open
        /// connection.
        /// </summary>
        public void RunCommand(string command)
        {
            byte[] message = new byte[100];
            // Each acknowledge must arrive within 100 ms.
            client.ReceiveTimeout = 100;
            try
            {
                int messageLength;
                m_tm.CreateRunCmdRequestMessage(ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                int bytes;
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }   
                catch (SocketException)
                {
                    string msg = "No run command request ack message received";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleRunCmdRequestAckMessage(data, bytes) != 0)
                {
                    string msg = "Bad run command request ack message";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                m_tm.CreateRunCmdMessage(command, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException)
                {
                    string msg = "No run command ack message received";
                    // This failure also goes to the form's status bar; no other step here does
                    // that.
                    m_form.Invoke(m_form.m_DelegateStatusBarText, msg);
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleRunCmdAckMessage(data, bytes) != 0)
                {
                    string msg = "No run command stop ack message";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                Log.Instance.LogMsg(String.Format("Running command '{0}' on remote target.", command), Log.Level.Info);
            }
            catch (SocketException exe)
            {
                ReportProcessInfo(exe.Message);
                throw new Exception(exe.Message);
            }
        }

        /// <summary>
        /// Returns true if the process is already running or if pidof finds it half a second after
        /// launch.
        /// </summary>
        private bool StartProcess(string processName, bool runInBackground, bool suppressLoggingOutput)
        {
            SshShell shell = null;
            SshExec exe = null;
            bool started = false;
            string stdOut = string.Empty;
            string stdErr = string.Empty;
            string runInBackgroundText = string.Empty;
            string suppressLoggingOutputText = string.Empty;

            try
            {

                // With both flags, app becomes "app > /dev/null 2>&1 &", so its output is
                // discarded and the shell returns at once.
                if (suppressLoggingOutput)
                {
                    suppressLoggingOutputText = " > /dev/null 2>&1";
                }

                if (runInBackground)
                {
                    runInBackgroundText = " &";
                }

                string command = string.Empty;
                String host = m_ipAddress;
                string user = Utils.GetDeviceUser(m_DeviceFamily);

                shell = new SshShell(host, user);
                shell.Password = m_pwd;
                shell.Connect();
                System.Threading.Thread.Sleep(500);

                exe = new SshExec(host, user);
                exe.Password = m_pwd;
                exe.Connect();

                stdOut = string.Empty;
                stdErr = string.Empty;
                // processName is not quoted here, so it reaches pidof and the shell exactly as
                // written.
                command = "pidof " + processName;
                int exitStatus = exe.RunCommand(command, ref stdOut, ref stdErr);
                stdOut = stdOut.Replace("\n", "");
                // pidof exits 0 when a process matches; the process is then already running and is
                // not launched again.
                if (exitStatus == 0)
                {
                    started = true;
                    return started;
                }

                // The launch goes through the interactive shell session, while the checks use the
                // exec session.
                shell.WriteLine(processName + suppressLoggingOutputText + runInBackgroundText);
                shell.WriteLine("\n"); //execute a blank line avoid command in the buffer of the shell
                // A single 500 ms wait, then one pidof check decides the result.
                System.Threading.Thread.Sleep(500);

                stdOut = string.Empty;
                stdErr = string.Empty;
                int exitStatus1 = exe.RunCommand(command, ref stdOut, ref stdErr);
                stdOut = stdOut.Replace("\n", "");
                if (exitStatus1 == 0)
                {
                    started = true;
                    return started;
                }
                return started;
            }
            catch (Exception exe1)
            {
                throw new Exception(exe1.Message);
            }
            finally
            {
                if (exe != null)
                {
                    exe.Close();
                    exe = null;
                }
                if (shell != null)
                {
                    shell.Close();
                    shell = null;
                }
            }
        }

        /// <summary>
        /// Runs one shell command over an SSH exec session, adding " &amp;" when runInBackground is
        /// set, and returns true whenever no exception occurs; exit status and output are not
        /// checked. The password comes from the family lookup, not from m_pwd, so a value set
        /// through Pwd does not apply here.
        /// </summary>
        private bool ExecuteSystemCommand(string systemCommand, bool runInBackground)
        {
            SshExec exe = null;
            string runInBackgroundText = string.Empty;

            try
            {

                String host = m_ipAddress;
                string user = Utils.GetDeviceUser(m_DeviceFamily);
                string pass = Utils.GetDevicePwd(m_DeviceFamily);

                exe = new SshExec(host, user);
                exe.Password = pass;

                if (runInBackground)
                {
                    runInBackgroundText = " &";
                }

                exe.Connect();
                System.Threading.Thread.Sleep(500);

                string stdOut = string.Empty;
                string stdErr = string.Empty;

                exe.RunCommand(systemCommand + runInBackgroundText, ref stdOut, ref stdErr);

                return true;
            }
            catch (Exception exe1)
            {
                throw new Exception(exe1.Message);
            }
            finally
            {
                if (exe != null)
                {
                    exe.Close();
                    exe = null;
                }
            }
        }

        /// <summary>
        /// Sends the given time to the device on its own connection, which is opened and closed
        /// here. A missing reply is logged as a warning and the method returns normally; a reply
        /// that fails the check throws.
        /// </summary>
        public void SetTimeDate(DateTime time)
        {
            byte[] message = new byte[100];
            try
            {
                Log.Instance.LogMsg("SetTimeDate: opening connection to " + m_ipAddress, Log.Level.Info);
                OpenConnection(m_ipAddress);
                // Set after connecting because OpenConnection creates a new socket with default
                // timeouts.
                client.ReceiveTimeout = 100;
                Log.Instance.LogMsg("Sending request to update time.", Log.Level.Info);
                int messageLength;
                m_tm.CreateSetTimeDateMessage(time, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                int bytes;
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    Log.Instance.LogMsg("Allowed exception if device doesn't support this command yet: No time message reply received" + ex.Message, Log.Level.Warn);
                    return;
                }

                if (m_tm.HandleTimeAckMessage(data, bytes) != 0)
                {
                    string msg = "No acknowledge from time set message, clock not set";
                    Log.Instance.LogMsg(msg, Log.Level.Error);
                    throw new Exception(msg);
                }
                Log.Instance.LogMsg("Got time set ack message.", Log.Level.Info);
            }
            catch (SocketException exe)
            {
                // Only SocketExceptions raised after connecting land here; OpenConnection failures
                // are plain Exceptions and pass through with their own message.
                Log.Instance.LogMsg("Socket exception: " + exe.Message, Log.Level.Error);
                throw new Exception("Could not connect to device.");
            }
            finally
            {
                Log.Instance.LogMsg("SetTimeDate: closing connection.", Log.Level.Info);
                CloseConnection();
            }
        }

        /// <summary>
        /// Sends a key to the device in two acknowledged steps, first its length and then its
        /// bytes, on a connection opened and closed here, and returns the device's reply text and
        /// code through replyMsg and replyCode.
        /// </summary>
        public void UploadKey(byte[] key, ref string replyMsg, ref int replyCode)
        {
            byte[] message = new byte[100];
            // Opened before the try: if connecting fails, OpenConnection has already closed its
            // socket and the finally below is not reached.
            OpenConnection(m_ipAddress);
            client.ReceiveTimeout = 100;
            try
            {
                Log.Instance.LogMsg("Sending key to device", Log.Level.Info);
                int messageLength;
                m_tm.CreateKeySizeUploadMessage(key.Length, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                int bytes;
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No key size reply message received ";
                    Log.Instance.LogMsg(msg,Log.Level.Error);
                    throw new Exception(msg + ex.Message);
                }
                if (m_tm.HandleKeySizeUploadReply(data, bytes) != 0)
                {
                    string msg = "No correct key size reply message ";
                    Log.Instance.LogMsg(msg, Log.Level.Error);
                    throw new Exception(msg);
                }
                Log.Instance.LogMsg("Key reply size message successful.", Log.Level.Info);

                Log.Instance.LogMsg("Sending key to device", Log.Level.Info);
                m_tm.CreateKeyUploadMessage(key, ref message, out messageLength);
                client.Send(message, messageLength, SocketFlags.None);
                try
                {
                    bytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    string msg = "No key reply message received ";
                    Log.Instance.LogMsg(msg, Log.Level.Error);
                    throw new Exception(msg + ex.Message);
                }
                // A non-zero return throws, whatever was written into replyMsg and replyCode by
                // then.
                if (m_tm.HandleKeyReplyMessage(ref replyMsg, ref replyCode, data, bytes) != 0)
                {
                    string msg = "No correct key reply message ";
                    Log.Instance.LogMsg(msg, Log.Level.Error);
                    throw new Exception(msg);
                }
                Log.Instance.LogMsg("Key reply message successful.", Log.Level.Info);
            }
            catch (SocketException ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Sends a key-upgrade request as JSON to port 3492 on a separate socket, then reads
        /// status, message and key name from the JSON reply; returns true only when status is "0".
        /// Errors never propagate: the method returns false with the exception message in status.
        /// </summary>
        public bool Upgrade340Key(string key, out string status, out string message, out string keyName)
        {
            bool upgraded = false;
            status = string.Empty;
            message = string.Empty;
            keyName = string.Empty;
            Socket tcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(m_ipAddress), 3492);
                tcpClient.ReceiveTimeout = 500;
                tcpClient.SendTimeout = 500;
                // Connects asynchronously so the wait can be capped at 2 seconds; on timeout the
                // method returns false with all outputs empty.
                var result = tcpClient.BeginConnect(remoteEP, null, null);

                if(result.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(2000), false))
                {
                    tcpClient.EndConnect(result);

                    // A key ABC gives the request text {"upgradekey":"ABC"}, sent as ASCII bytes.
                    string command = "{" + String.Format("\"upgradekey\":\"{0}\"", key) + "}";
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(command);

                    Log.Instance.LogMsg(String.Format("Sending request to upgrade key. Cmd={0}", command), Log.Level.Info);

                    int totalBytes = data.Length;
                    int bytes = 0;
                    while ((bytes = tcpClient.Send(data, bytes, totalBytes, SocketFlags.None)) > 0)
                    {
                        totalBytes -= bytes;
                    }

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // Polls every 100 ms for up to 10 seconds for the first reply bytes; if none
                    // arrive, the outputs stay empty and the result is false.
                    while (tcpClient.Available == 0)
                    {
                        Thread.Sleep(100);

                        if (stopWatch.ElapsedMilliseconds >= 10000)
                            break;
                    }
                    stopWatch.Stop();

                    if (tcpClient.Available > 0)
                    {
                        List<byte> dataList = new List<byte>();
                        byte[] receivedData = new byte[1024];
                        // Reads only what has already arrived; bytes arriving after Available
                        // drops to zero are not part of the parsed text.
                        while (tcpClient.Available > 0)
                        {
                            bytes = tcpClient.Receive(receivedData, 1024, SocketFlags.None);
                            for (int i = 0; i < bytes; i++)
                            {
                                dataList.Add(receivedData[i]);
                            }
                        }

                        // Text that is not valid JSON makes Deserialize throw, and the catch below
                        // puts the message in status.
                        JsonElement root = JsonSerializer.Deserialize<JsonElement>(Encoding.Default.GetString(dataList.ToArray()));

                        // The fields are read from the object under the property named
                        // String.Empty; if the reply has no such property, status stays empty and
                        // the result is false.
                        if (root.TryGetProperty(String.Empty, out JsonElement responseObj))
                        {
                            if (responseObj.TryGetProperty("status", out JsonElement statusObj))
                            {
                                status = statusObj.ToString();
                            }
                            if (responseObj.TryGetProperty("message", out JsonElement messageObj))
                            {
                                message = messageObj.ToString();
                            }
                            if (responseObj.TryGetProperty("keyname", out JsonElement keynameObj))
                            {
                                keyName = keynameObj.ToString();
                            }
                        }

                        upgraded = (status == "0");

                    }

                    tcpClient.Disconnect(true);
                }
            }
            catch (SocketException ex)
            {
                upgraded = false;
                status = ex.Message;
            }
            catch (Exception ex)
            {
                upgraded = false;
                status = ex.Message;
            }
            finally
            {
                if (tcpClient.Connected)
                    tcpClient.Close();
            }
            return upgraded;
        }

        /// <summary>
        /// Sends status text to the form synchronously, but only when called from another thread;
        /// on the form's own thread the text is dropped.
        /// </summary>
        private void ReportProcessInfo(string s)
        {
            if (m_form.InvokeRequired == true)
            {
                m_form.Invoke(new DelegateProcessInfo(m_form.ProcessInfo), new object[] { s });
            }
        }

        /// <summary>
        /// Wraps a value in single quotes for a POSIX shell, closing and reopening the quote around
        /// each embedded quote, so it's becomes 'it'\''s' and null becomes ''.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }


}
