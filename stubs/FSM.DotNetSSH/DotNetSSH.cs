// Stand-in for the FSM.DotNetSSH library (served by no registry): a small working replacement
// written from the program's calls, doing the work over SSH.NET. Only the members the program uses:
// Scp get/put with transfer events, SshExec (exit status, stdout, stderr), SshShell (shell with a pty).
using System;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace FSM.DotNetSSH
{
    public delegate void FileTransferEvent(string src, string dst, int transferredBytes, int totalBytes, string message);

    public class SshTransferException : Exception
    {
        public SshTransferException(string msg) : base(msg)
        {
        }
    }

    public abstract class SshTransferProtocolBase
    {
        protected string m_host;
        protected string m_user;
        protected string m_password;

        protected SshTransferProtocolBase(string host, string user)
        {
            m_host = host;
            m_user = user;
        }

        public string Password
        {
            set { m_password = value; }
        }

        public event FileTransferEvent OnTransferStart;
        public event FileTransferEvent OnTransferProgress;
        public event FileTransferEvent OnTransferEnd;

        public abstract void Connect();
        public abstract void Put(string localFrom, string remoteTo);
        public abstract void Get(string remoteFrom, string localTo);
        public abstract void Close();

        protected void SendStartMessage(string src, string dst, int transferred, int total, string msg)
        {
            OnTransferStart?.Invoke(src, dst, transferred, total, msg);
        }

        protected void SendProgressMessage(string src, string dst, int transferred, int total, string msg)
        {
            OnTransferProgress?.Invoke(src, dst, transferred, total, msg);
        }

        protected void SendEndMessage(string src, string dst, int transferred, int total, string msg)
        {
            OnTransferEnd?.Invoke(src, dst, transferred, total, msg);
        }
    }

    /// <summary>SCP over port 22: Put runs "scp -t" and Get "scp -f" on the remote side.</summary>
    public class Scp : SshTransferProtocolBase
    {
        private ScpClient m_client;

        public Scp(string host, string user) : base(host, user)
        {
        }

        public override void Connect()
        {
            m_client = new ScpClient(m_host, m_user, m_password);
            m_client.Connect();
        }

        public override void Put(string localFrom, string remoteTo)
        {
            FileInfo fi = new FileInfo(localFrom);
            int total = (int)fi.Length;
            SendStartMessage(localFrom, remoteTo, 0, total, "Connected, starting transfer.");
            EventHandler<ScpUploadEventArgs> progress = (s, e) => SendProgressMessage(localFrom, remoteTo, (int)e.Uploaded, (int)e.Size, "Transferring...");
            m_client.Uploading += progress;
            try
            {
                m_client.Upload(fi, remoteTo);
            }
            catch (SshException ex)
            {
                throw new SshTransferException(ex.Message);
            }
            finally
            {
                m_client.Uploading -= progress;
            }
            SendEndMessage(localFrom, remoteTo, total, total, "Transfer ended.");
        }

        public override void Get(string remoteFrom, string localTo)
        {
            bool started = false;
            long size = 0;
            EventHandler<ScpDownloadEventArgs> progress = (s, e) =>
            {
                size = e.Size;
                if (!started)
                {
                    started = true;
                    SendStartMessage(remoteFrom, localTo, 0, (int)e.Size, "Connected, starting transfer.");
                }
                SendProgressMessage(remoteFrom, localTo, (int)e.Downloaded, (int)e.Size, "Transferring...");
            };
            m_client.Downloading += progress;
            try
            {
                using (FileStream fs = new FileStream(localTo, FileMode.Create))
                {
                    m_client.Download(remoteFrom, fs);
                }
            }
            catch (SshException ex)
            {
                // no partial or empty local file is left behind a failed transfer
                File.Delete(localTo);
                throw new SshTransferException(ex.Message);
            }
            finally
            {
                m_client.Downloading -= progress;
            }
            SendEndMessage(remoteFrom, localTo, (int)size, (int)size, "Transfer ended.");
        }

        public override void Close()
        {
            if (m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }
        }
    }

    /// <summary>Runs one command per call on an exec channel.</summary>
    public class SshExec
    {
        private readonly string m_host;
        private readonly string m_user;
        private string m_password;
        private SshClient m_client;

        public SshExec(string host, string user)
        {
            m_host = host;
            m_user = user;
        }

        public SshExec(string host, string user, string password) : this(host, user)
        {
            m_password = password;
        }

        public string Password
        {
            set { m_password = value; }
        }

        public bool Connected
        {
            get { return m_client != null && m_client.IsConnected; }
        }

        public void Connect()
        {
            m_client = new SshClient(m_host, m_user, m_password);
            m_client.Connect();
        }

        /// <summary>Returns the remote exit status; stdOut and stdErr get the command's output.</summary>
        public int RunCommand(string command, ref string stdOut, ref string stdErr)
        {
            using (SshCommand cmd = m_client.CreateCommand(command))
            {
                cmd.Execute();
                stdOut = cmd.Result;
                stdErr = cmd.Error;
                return cmd.ExitStatus ?? -1;
            }
        }

        public void Close()
        {
            if (m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }
        }
    }

    /// <summary>An interactive shell on a pty; WriteLine types a line into it.</summary>
    public class SshShell
    {
        private readonly string m_host;
        private readonly string m_user;
        private string m_password;
        private SshClient m_client;
        private ShellStream m_stream;

        public SshShell(string host, string user)
        {
            m_host = host;
            m_user = user;
        }

        public string Password
        {
            set { m_password = value; }
        }

        public void Connect()
        {
            m_client = new SshClient(m_host, m_user, m_password);
            m_client.Connect();
            m_stream = m_client.CreateShellStream("vt100", 80, 24, 0, 0, 1024);
        }

        public void WriteLine(string data)
        {
            m_stream.Write(data + "\r");
            m_stream.Flush();
        }

        public void Close()
        {
            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream = null;
            }
            if (m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }
        }
    }
}

namespace FSM.DotNetSSH.java.lang
{
    public class Thread
    {
        public static void Sleep(int millis)
        {
            System.Threading.Thread.Sleep(millis);
        }
    }
}
