// Stand-in for Starksoft.Net.Ftp.FtpClient: only the members MelviVik.Update.FtpConnection calls
// (host/port, binary/passive, Open, ChangeDirectory, GetFileSize, GetFile, Close, Abort, an HTTP
// proxy), doing the work over FluentFTP.
using System;
using System.IO;
using System.Net;
using FluentFTP;
using FluentFTP.Proxy.SyncProxy;
using Starksoft.Net.Proxy;

namespace Starksoft.Net.Ftp
{
    public enum TransferType { None, Ascii, Binary }

    public enum TransferMode { Active, Passive }

    public class FtpClient
    {
        private FluentFTP.FtpClient m_client;

        public string Host { get; set; }
        public int Port { get; set; } = 21;
        public TransferType FileTransferType { get; set; } = TransferType.Binary;
        public TransferMode DataTransferMode { get; set; } = TransferMode.Passive;
        /// <summary>Timeout of the control and data connections, in milliseconds.</summary>
        public int TransferTimeout { get; set; } = 30000;
        /// <summary>HTTP proxy the connections are tunnelled through (CONNECT), or null.</summary>
        public IProxyClient Proxy { get; set; }

        public bool IsConnected { get { return m_client != null && m_client.IsConnected; } }

        /// <summary>Connects to Host:Port (through Proxy when set) and logs in.</summary>
        public void Open(string user, string password)
        {
            var credentials = new NetworkCredential(user, password);
            if (Proxy == null)
            {
                m_client = new FluentFTP.FtpClient(Host, credentials, Port);
            }
            else
            {
                m_client = new FtpClientHttp11Proxy(new FtpProxyProfile
                {
                    ProxyHost = Proxy.ProxyHost,
                    ProxyPort = Proxy.ProxyPort,
                    FtpHost = Host,
                    FtpPort = Port,
                    FtpCredentials = credentials
                });
            }
            m_client.Config.DataConnectionType = DataTransferMode == TransferMode.Passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            m_client.Config.DownloadDataType = FileTransferType == TransferType.Ascii ? FtpDataType.ASCII : FtpDataType.Binary;
            m_client.Config.ConnectTimeout = m_client.Config.ReadTimeout = m_client.Config.DataConnectionReadTimeout = TransferTimeout;
            m_client.Connect();
        }

        public void ChangeDirectory(string path)
        {
            m_client.SetWorkingDirectory(path);
        }

        /// <summary>SIZE of a remote file; throws when the server refuses it.</summary>
        public long GetFileSize(string path)
        {
            long size = m_client.GetFileSize(path, -1);
            if (size < 0)
            {
                throw new IOException(m_client.LastReply.Code + " " + m_client.LastReply.Message);
            }
            return size;
        }

        /// <summary>RETR of a remote file written into outStream (from outStream's length when restart).</summary>
        public void GetFile(string remotePath, Stream outStream, bool restart)
        {
            if (outStream == null)
            {
                throw new ArgumentNullException("outStream");
            }
            if (!m_client.DownloadStream(outStream, remotePath, restart ? outStream.Length : 0))
            {
                throw new IOException(m_client.LastReply.Code + " " + m_client.LastReply.Message);
            }
        }

        public void Close()
        {
            m_client?.Disconnect();
        }

        /// <summary>Ends the transfer in progress by dropping the connection.</summary>
        public void Abort()
        {
            m_client?.Dispose();
        }
    }
}
