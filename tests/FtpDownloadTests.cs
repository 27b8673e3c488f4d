/*
 * Downloads images through FtpConnection from a local FTP server filled by UpdateStandIn.AddImage.
 * It checks the bytes written, the progress reports, the error log for a missing file or folder,
 * and a download routed through an HTTP CONNECT proxy. NewConnection saves a proxy setting before
 * building each connection and wires both progress delegates into lists the test inspects
 * afterwards. The proxy setting is saved configuration, which is why the class sits in the
 * "Settings" collection and why the proxy test saves a default setting again when it ends.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MelviVik.Business;
using MelviVik.SystemConfig;
using MelviVik.Update;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// FtpConnection as OnlineMode.DownloadUpdateImages calls it, against the FTP stand-in.
    /// </summary>
    [Collection("Settings")]
    public class FtpDownloadTests
    {
        /// <summary>
        /// Every value given to the update-progress delegate. xUnit creates a new class instance
        /// per test, so this list starts empty for each test.
        /// </summary>
        private readonly List<int> m_progress = new List<int>();
        /// <summary>
        /// The max argument of each setup-progress call.
        /// </summary>
        private readonly List<int> m_sizes = new List<int>();

        private FtpConnection NewConnection(ProxySetting proxy)
        {
            Directory.CreateDirectory(BusinessLogic.p_DynamicUpdateFolder);
            // A null proxy saves a new default ProxySetting, replacing whatever an earlier test
            // saved.
            new SysConfigBusinessLogic().SaveProxySetting(proxy ?? new ProxySetting());
            // The setup delegate keeps only max and ignores min and value.
            FtpConnection ftp = new FtpConnection(new TALLALIN.DelegateUpdateProgressBar(m_progress.Add), new TALLALIN.DelegateSetupProgressBar((min, max, value) => m_sizes.Add(max)));
            ftp.SetupFTPParameters("127.0.0.1", "update", "update");
            return ftp;
        }

        [Fact]
        public void DownloadFetchesAnImageOfSeveralBlocksWithProgress()
        {
            // At 100000 bytes the download must report progress more than twice and end at the
            // full size.
            byte[] image = UpdateStandIn.AddImage("ftp-tests", "image.bin", 100000);
            string local = TestFiles.NewDbFile("image.bin");
            FtpConnection ftp = NewConnection(null);

            ftp.DownloadFile("ftp-tests", local, "image.bin");

            Assert.True(ftp.p_Success);
            Assert.Equal(image, File.ReadAllBytes(local));
            // The last max and the last progress value must both equal the byte count, so progress
            // is counted in bytes, not percent.
            Assert.Equal(100000, m_sizes.Last());
            Assert.True(m_progress.Count > 2);
            Assert.Equal(100000, m_progress.Last());
        }

        [Theory]
        [InlineData("ftp-tests", "missing.bin", "Could not get the size of the update file: ")]
        [InlineData("no-such-folder", "image.bin", "Could not change to the update folder on the server: ")]
        public void MissingRemoteFileGivesFalseOnEveryRetryAndAMessage(string path, string file, string message)
        {
            // An image does exist in ftp-tests, so the first case fails only on the file name and
            // the second only on the folder.
            UpdateStandIn.AddImage("ftp-tests", "image.bin", 1000);
            LogCapture log = LogCapture.Start();
            // OnlineMode tries a download four times (m_retries = 3), each with a new connection.
            for (int retry = 0; retry <= 3; retry++)
            {
                FtpConnection ftp = NewConnection(null);
                ftp.DownloadFile(path, TestFiles.NewDbFile(file), file);
                Assert.False(ftp.p_Success);
            }

            // The four attempts together must log exactly four error lines that start with the
            // case's message and contain the server's 550 reply.
            Assert.Equal(4, log.Lines.Count(l => l.StartsWith("error ERROR:" + message) && l.Contains("550")));
        }

        [Fact]
        public void DownloadGoesThroughTheProxySetting()
        {
            byte[] image = UpdateStandIn.AddImage("ftp-tests", "proxied.bin", 5000);
            string local = TestFiles.NewDbFile("proxied.bin");
            // The proxy listens on a free loopback port and stops listening when the using block
            // ends.
            using (ConnectProxy proxy = new ConnectProxy())
            {
                FtpConnection ftp = NewConnection(new ProxySetting { ProxySettingsEnabled = true, Address = "127.0.0.1", Port = proxy.Port.ToString() });

                ftp.DownloadFile("ftp-tests", local, "proxied.bin");

                Assert.True(ftp.p_Success);
                Assert.Equal(image, File.ReadAllBytes(local));
                // The recorded request line shows that the FTP control connection to port 21 went
                // through the proxy.
                Assert.Contains("CONNECT 127.0.0.1:21 HTTP/1.1", proxy.Requests);
            }
            // Restores a default proxy setting so that later tests do not connect through a proxy
            // that no longer listens.
            new SysConfigBusinessLogic().SaveProxySetting(new ProxySetting());
        }

        /// <summary>
        /// An HTTP proxy on a free loopback port that tunnels CONNECT requests and records them.
        /// </summary>
        private sealed class ConnectProxy : System.IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port. Port reads the chosen number from
            /// LocalEndpoint once the listener has started.
            /// </summary>
            private readonly TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Requests = new List<string>();

            public ConnectProxy()
            {
                // The accept loop runs on a background thread so the constructor returns at once.
                // Stop in Dispose makes AcceptTcpClient throw SocketException, which ends the
                // loop.
                m_listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = m_listener.AcceptTcpClient();
                            // Each client gets its own tunnel thread, so several connections can
                            // be tunnelled at the same time.
                            new Thread(() => Tunnel(client)) { IsBackground = true }.Start();
                        }
                    }
                    catch (SocketException) { }
                }) { IsBackground = true }.Start();
            }

            public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

            private void Tunnel(TcpClient client)
            {
                NetworkStream down = client.GetStream();
                List<string> lines = new List<string>();
                StringBuilder line = new StringBuilder();
                // Reads the request header one byte at a time, dropping CR and splitting on LF,
                // until an empty line ends it. Reading bytes directly rather than through a
                // buffered reader leaves anything after the header in the stream for the tunnel.
                for (int b = down.ReadByte(); b >= 0; b = down.ReadByte())
                {
                    if (b != '\n') { if (b != '\r') line.Append((char)b); continue; }
                    if (line.Length == 0) break;
                    lines.Add(line.ToString());
                    line.Clear();
                }
                lock (Requests) Requests.Add(lines[0]);
                string[] target = lines[0].Split(' ')[1].Split(':');
                TcpClient server = new TcpClient(target[0], int.Parse(target[1]));
                byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                // The 200 reply goes out before any copying, because the client waits for it
                // before it talks to the server.
                down.Write(ok, 0, ok.Length);
                NetworkStream up = server.GetStream();
                // Server-to-client bytes are copied on their own thread while this thread copies
                // client-to-server. When one copy ends it closes the other side's socket, which
                // ends the opposite copy, and the IOException that this may raise is caught.
                new Thread(() => { try { up.CopyTo(down); } catch (IOException) { } client.Close(); }) { IsBackground = true }.Start();
                try { down.CopyTo(up); } catch (IOException) { }
                server.Close();
            }

            public void Dispose()
            {
                // Stopping the listener ends the accept loop, but tunnels already open keep
                // running on their background threads.
                m_listener.Stop();
            }
        }
    }
}
