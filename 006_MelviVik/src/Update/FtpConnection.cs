/*
 * Downloads one file from an FTP server into a local file and reports progress to the caller's
 * progress-bar delegates. The caller first configures the shared FtpClient through
 * SetupFTPParameters, which stores the server and credentials and applies port, transfer mode and
 * any system proxy. DownloadFile then connects, changes directory, reads the remote size and
 * fetches the file into memory. It copies that memory to disk in chunks and closes everything.
 * Failures are logged instead of thrown, so callers read p_Success afterwards, and Abort can stop
 * the chunk loop while the UI pumps events.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using MelviVik.Base_Classes;
using MelviVik.TALLALIN.Synchronisation;
using MelviVik.SystemConfig;
using SingletonLogger.Logger;
using Starksoft.Net.Ftp;
using Starksoft.Net.Proxy;

namespace MelviVik.Update
{
    /// <summary>
    /// Wraps one FtpClient that is reused for every download; SetupFTPParameters must run before
    /// DownloadFile, because only setProperties assigns the host and port.
    /// </summary>
    class FtpConnection
    {
        /// <summary>
        /// Called after every chunk copied to disk with the running byte total and the remote size.
        /// </summary>
        public DelegateUpdateProgressBar m_DelegateUpdateProgressBarWithProgressChanged;
        /// <summary>
        /// Called as (min, max, value): once with 0..100 before connecting, then again with
        /// 0..remote size once the size is known.
        /// </summary>
        public DelegateSetupProgressBar m_DelegateSetupProgressBar;

        private Starksoft.Net.Ftp.FtpClient ftp;
        private bool chkRestart;
        /// <summary>
        /// 32768-byte chunk size for copying the downloaded data to the local file.
        /// </summary>
        private const int BUFFERSIZE = 4096 * 8;
        /// <summary>
        /// Checked by the copy loop before each chunk; set by Abort and reset to false just before
        /// the loop starts.
        /// </summary>
        private bool m_Aborted;
        /// <summary>
        /// Stays false unless the local file ends up exactly as long as the remote size;
        /// DownloadFile never throws, so this is the only success signal.
        /// </summary>
        private bool m_Success = false;
        private string m_server;
        private string m_username;
        private string m_passwd;
        private string m_remoteFile;
        private string m_localFile;
        /// <summary>
        /// Supplies the localized prefixes for the error messages thrown inside DownloadFile,
        /// looked up in the current UI culture.
        /// </summary>
        private ResourceManager _ResManager = new ResourceManager("MelviVik.Update.UpdateStrings", Assembly.GetExecutingAssembly());

        public FtpConnection(DelegateUpdateProgressBar upb, DelegateSetupProgressBar spb)
        {
            ftp = new FtpClient();
            m_DelegateUpdateProgressBarWithProgressChanged = upb;
            m_DelegateSetupProgressBar = spb;
        }

        // OnlineMode's progress bar takes the bytes downloaded of the file size the setup delegate gives it.
        public FtpConnection(TALLALIN.DelegateUpdateProgressBar upb, TALLALIN.DelegateSetupProgressBar spb)
            : this(e => upb((int)e.BytesDownloaded), (min, max, value) => spb(min, max, value)) { }

        /// <summary>
        /// Fills the credentials from fixed values, with the password taken from the
        /// device-password helper for the given device family, then applies them to the client.
        /// </summary>
        private void SetupFTPParameters()
        {
            m_username = "FTP_USERNAME_PLACEHOLDER";
            m_passwd = Utils.GetDevicePwd(DeviceFamilyType.Family_GARRALIA2xxs);
            m_server = "ftp.updates.example";

            setProperties();
        }
        /// <summary>
        /// Stores caller-supplied server and credentials, then pushes host, port, transfer settings
        /// and proxy onto the client.
        /// </summary>
        public void SetupFTPParameters(string server, string username, string password)
        {
            m_server = server;
            m_username = username;
            m_passwd = password;

            setProperties();
        }

        /// <summary>
        /// Runs the whole transfer synchronously on the calling thread; every exception ends in the
        /// catch below, so the result is read from p_Success rather than from an exception.
        /// </summary>
        public void DownloadFile(string path, string localfile, string remotefile)
        {
            long size = 0;
            FileStream fs = null;
            Stream responseStream = null;
            m_Success = false;

            m_remoteFile = remotefile;
            m_localFile = localfile;

            // setup progress bar (0 - 100)
            m_DelegateSetupProgressBar(0, 100, 0);

            /// Local file ////////////////////////////////////////////////////
            Log.Instance.LogMsg("Connecting to " + ftp.Host, Log.Level.info);

            try
            {
                // Connects to the host and port set earlier by setProperties.
                ftp.Open(m_username, m_passwd);

                try
                {
                    // The following line makes sure that home directody path also gets added in the specified path.
                    // Note that at least one "/" symbol must before the directory path in the Change Directory string
                    ftp.ChangeDirectory("/" + path + "/");
                }
                catch (Exception directoryException)
                {
                    // Prefixes the library's message with a localized text; the outer catch only
                    // logs it.
                    throw new Exception(_ResManager.GetString("String1", BLShared.CurrentUICulture) + directoryException.Message);
                }

                Log.Instance.LogMsg("Changed directory.", Log.Level.info);

                // try and get the filesize of the remote update file
                try
                {
                    size = ftp.GetFileSize(m_remoteFile);
                    // Rescales the bar so that it counts bytes; a size above int.MaxValue makes
                    // Convert.ToInt32 throw, which is reported through the same localized error.
                    m_DelegateSetupProgressBar(0, Convert.ToInt32(size), 0);
                }
                catch (Exception f)
                {
                    throw new Exception(_ResManager.GetString("String2", BLShared.CurrentUICulture) + f.Message);
                }

                Log.Instance.LogMsg("Got remote filesize.", Log.Level.info);

                // open local file
                if (chkRestart)
                {
                    fs = new FileStream(m_localFile, FileMode.Append, FileAccess.Write);
                    Log.Instance.LogMsg("restart, opened local filestream.", Log.Level.info);

                    // In restart mode an existing local file as long as or longer than the remote
                    // one leaves nothing to fetch, so the download is treated as an error.
                    if (fs.Length >= size)
                    {
                        Log.Instance.LogMsg(m_localFile + " is larger than the file on the server. No data was transferred...", Log.Level.error);
                        throw new Exception(_ResManager.GetString("String3", BLShared.CurrentUICulture));
                    }
                    else
                    {
                        Log.Instance.LogMsg("Restarting at " + fs.Length + "...", Log.Level.warning);
                    }
                }
                else
                {
                    // FileMode.Create truncates any existing local file, so a non-restart download
                    // always starts from zero bytes.
                    fs = new FileStream(m_localFile, FileMode.Create, FileAccess.Write);
                    Log.Instance.LogMsg("Opened local filestream.", Log.Level.info);
                }

                ////////////////////////////////////////////////////////////////////////
                /// FTP Server Set Up
                Log.Instance.LogMsg("Sending GET command.", Log.Level.info);
                // The whole remote file is fetched into memory first, and the loop below only
                // copies it to disk in chunks.
                responseStream = new MemoryStream();
                ftp.GetFile(m_remoteFile, responseStream, false);
                // Rewinds after GetFile has written to the stream; without this the first Read
                // would return 0 and nothing would be copied.
                responseStream.Position = 0;
                byte[] buffer = new byte[BUFFERSIZE];

                Log.Instance.LogMsg("Start reading in file.", Log.Level.info);
                long totalBytesRead = 0;
                // Priming read: the loop writes the chunk it already holds, then reads the next
                // one.
                int bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                totalBytesRead += bytesRead;

                ////////////////////////////////////////////////////////////////////////
                /// Local File Set Up
                Log.Instance.LogMsg("Downloading file " + m_remoteFile + "...", Log.Level.info);

                m_Aborted = false;
                while (bytesRead > 0 && !m_Aborted)
                {
                    fs.Write(buffer, 0, bytesRead);
                    bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                    totalBytesRead += bytesRead;

                    // Reports run one chunk ahead of the writes. For a 100000-byte file the totals
                    // are 65536, 98304, 100000 and 100000, the last sent after the final 1696
                    // bytes are written.
                    m_DelegateUpdateProgressBarWithProgressChanged(new DownloadProgressChangedArgs(totalBytesRead, size));
                    // Pumps the UI message queue so that the bar repaints and an Abort click can
                    // be handled during the loop.
                    Application.DoEvents();              
                }

                // An aborted or short copy leaves m_Success false, with no error logged.
                if (fs.Length == size)
                {
                    Log.Instance.LogMsg(m_remoteFile + " downloaded successfully.", Log.Level.info);
                    m_Success = true;
                }
            }
            catch (Exception e)
            {
                // Connection, directory, size and file errors all end here as a log entry only.
                Log.Instance.LogMsg("ERROR:" + e.Message, Log.Level.error);
            }
            finally
            {
                // clean up
                if (fs != null)
                { fs.Close(); }

                if (responseStream != null)
                { responseStream.Close(); }


                // Closing errors are logged separately so that they cannot hide the download
                // result.
                try
                {
                    // close remote connection
                    if (ftp.IsConnected)
                    {
                        ftp.Close();
                    }
                }
                catch (Exception f)
                {
                    Log.Instance.LogMsg("Could not succesfully close the FTP connection: " + f.Message, Log.Level.error);
                }
            }
        }

        private void setProperties()
        {
            // Fixed FTP settings: port 21, binary transfers and passive data connections.
            ftp.Port = 21;
            ftp.Host = m_server;

            ftp.FileTransferType = TransferType.Binary;
            ftp.DataTransferMode = TransferMode.Passive;

            SysConfigBusinessLogic sysConfigBusinessLogic = new SysConfigBusinessLogic();
            // A proxy is attached only when the system configuration has proxy settings and they
            // are enabled.
            if (sysConfigBusinessLogic.ProxySetting != null && sysConfigBusinessLogic.ProxySetting.ProxySettingsEnabled)
            {
                int proxyport;
                try
                {
                    proxyport = Convert.ToInt32(sysConfigBusinessLogic.ProxySetting.Port);
                }
                catch
                {
                    // Any port value that Convert.ToInt32 rejects falls back to 8080.
                    proxyport = 8080;
                }

                HttpProxyClient proxy = new HttpProxyClient();
                proxy.ProxyHost = sysConfigBusinessLogic.ProxySetting.Address;
                proxy.ProxyPort = proxyport;
                ftp.Proxy = proxy;
            }
        }

        /// <summary>
        /// The flag stops the copy loop at its next check; ftp.Abort is also sent to the client.
        /// </summary>
        public void Abort()
        {
            m_Aborted = true;
            ftp.Abort();
        }

        public bool p_Abort { get { return m_Aborted; } }

        public bool p_Connected { get { return ftp.IsConnected; } }

        public bool p_Success { get { return m_Success; } }

        /// <summary>
        /// Reads and writes the client's transfer timeout directly; nothing is kept in this class.
        /// </summary>
        public int p_Timeout { get { return ftp.TransferTimeout; } set { ftp.TransferTimeout = value; } }

        public override string ToString()
        {
            return ("Server " + ftp.Host);
        }
    }

    /// <summary>
    /// Immutable pair of the running byte total and the remote file size, built once per progress
    /// report.
    /// </summary>
    public class DownloadProgressChangedArgs : EventArgs
    {
        private long _BytesDownloaded;
        private long _TotalBytes;
        public DownloadProgressChangedArgs(long bytesDownloaded, long totalBytes)
        {
            _BytesDownloaded = bytesDownloaded;
            _TotalBytes = totalBytes;
        }

        public long BytesDownloaded { get { return _BytesDownloaded; } }
        public long TotalBytes { get { return _TotalBytes; } }
    }    
}
