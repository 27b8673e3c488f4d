/*
 * Tests drive TransferForm queues against instruments reached over SSH and checks their effect
 * with shell commands on the instrument itself. Each test fills a form's queue, and Instrument.Run
 * shows the form modally so its Load runs the queue; Run returns the form's result and the last
 * reported status. Most tests set up device state with Sh first and read it back with Sh
 * afterwards. One test instead serves a local TCP listener that answers once and then stays
 * silent, to check how the form reports a missing reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FSM.DotNetSSH;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using MelviVik.TALLALIN.Synchronisation;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// The stand-in instruments (stubs/Instrument): runs a shell command on one over SSH, to set up
    /// or look at its state, and runs a TransferForm queue the way OnlineMode does.
    /// </summary>
    static class Instrument
    {
        public static string Tallalin => Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA2xx);
        public static string Garralia340 => Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA340);

        /// <summary>
        /// Opens a new SSH session per call with the family's address, user and password, and
        /// discards stderr. Trimming drops the trailing newline, so single-line output compares
        /// directly with expected strings.
        /// </summary>
        public static string Sh(DeviceFamilyType family, string command)
        {
            SshExec exec = new SshExec(Utils.GetDeviceIPAdresse(family), Utils.GetDeviceUser(family), Utils.GetDevicePwd(family));
            exec.Connect();
            string stdOut = string.Empty, stdErr = string.Empty;
            exec.RunCommand(command, ref stdOut, ref stdErr);
            exec.Close();
            return stdOut.Trim();
        }

        /// <summary>Shows the form (its Load starts the queue) and returns the result and the last status.</summary>
        public static (bool result, string status) Run(TransferForm tf)
        {
            // Each status update overwrites this, so only the last one is returned.
            string status = null;
            tf.p_DelegateUpdateStatus = s => status = s.ToString();
            tf.ShowDialog();
            // Runs after every dialog; the start-then-kill test runs the same form a second time
            // with a new entry.
            tf.ClearFiles();
            return (tf.p_result, status);
        }

        public static TransferForm Form(string address) => new TransferForm(address, true);

        /// <summary>
        /// pidof prints nothing when no such process exists, so the trimmed output is empty exactly
        /// when the app is not running.
        /// </summary>
        public static bool AppRuns() => Sh(DeviceFamilyType.GARRALIA2xx, "pidof garralia270app") != string.Empty;
    }

    [Collection("Instrument")]
    public class TransferTests
    {
        const DeviceFamilyType Tal = DeviceFamilyType.GARRALIA2xx;

        [Fact]
        public void Download_brings_the_device_information_file()
        {
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddDownloadScpFile(local, "/var/lock/garralia270appInfo.xml");

            Assert.True(Instrument.Run(tf).result);
            Assert.Contains("<PcbNr Value=", File.ReadAllText(local));
        }

        [Theory]
        [InlineData(DeviceFamilyType.GARRALIA2xx)]
        [InlineData(DeviceFamilyType.GARRALIA340)]
        public void Upload_puts_the_file_and_makes_it_executable(DeviceFamilyType family)
        {
            string local = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllText(local, "firmware image");
            TransferForm tf = Instrument.Form(Utils.GetDeviceIPAdresse(family));
            // Gives the form the family, so the 340 is reached with its own login rather than the
            // 2xx one.
            tf.SetDeviceFamily(family);
            tf.AddUploadScpFile(local, "/home/update.upl");

            Assert.True(Instrument.Run(tf).result);
            // stat and cat print on two lines, joined here: the expected "777 firmware image" is
            // mode 777 followed by the uploaded text.
            Assert.Equal("777 firmware image", Instrument.Sh(family, "stat -c %a /home/update.upl; cat /home/update.upl").Replace("\n", " "));
        }

        [Fact]
        public void Replace_copies_the_temporary_file_over_the_target()
        {
            // Target and temporary file hold different text, so the check can tell whether the
            // copy happened.
            Instrument.Sh(Tal, "echo new > /home/image.tmp; echo old > /home/image");
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddCopyScpTask("/home/image.tmp", "/home/image");

            Assert.True(Instrument.Run(tf).result);
            Assert.Equal("777 new", Instrument.Sh(Tal, "stat -c %a /home/image; cat /home/image").Replace("\n", " "));
        }

        [Fact]
        public void Start_then_kill_the_application_process()
        {
            // Stops the app first, so a running process afterwards can only come from the queued
            // start.
            Instrument.Sh(Tal, "/sbin/garralia270stop");
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddCommandScp("garralia270app", true, true);
            Assert.True(Instrument.Run(tf).result);
            Assert.True(Instrument.AppRuns());

            tf.AddProcessScp("garralia270app");
            Assert.True(Instrument.Run(tf).result);
            Assert.False(Instrument.AppRuns());
        }

        [Fact]
        public void Stop_the_application_with_its_stop_command()
        {
            // Starts the app only if it is not running; setsid, the redirected streams and the
            // trailing & let the SSH command return without waiting for it.
            Instrument.Sh(Tal, "pidof garralia270app || setsid garralia270app </dev/null >/dev/null 2>&1 &");
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddGARRALIA270StopCommand();

            Assert.True(Instrument.Run(tf).result);
            Assert.False(Instrument.AppRuns());
        }

        [Fact]
        public void System_command_reboots_the_device()
        {
            // Counts lines containing reboot in the power log; if the log is missing, grep -c
            // still prints 0, so int.Parse gets a number. With 3 before the queue, 4 is expected
            // after it.
            const string count = "cat /var/log/garralia-power.log 2>/dev/null | grep -c reboot";
            int before = int.Parse(Instrument.Sh(Tal, count));
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddSystemCommandScp("/sbin/reboot", false);

            Assert.True(Instrument.Run(tf).result);
            Assert.Equal(before + 1, int.Parse(Instrument.Sh(Tal, count)));
        }

        [Theory]
        [InlineData("/home/static.db", true)]
        [InlineData("/home/no such file", false)]
        public void File_exists_on_the_device(string path, bool exists)
        {
            // Asked directly on the form, with no queue and no dialog; the second path contains
            // spaces.
            Assert.Equal(exists, Instrument.Form(Instrument.Tallalin).FileExistsOnLinux(path));
        }

        [Fact]
        public void Control_service_runs_a_command()
        {
            Instrument.Sh(Tal, "touch /home/garralia270app.001 /home/garralia270app.002");
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddCommand("rm /home/garralia270app.*");

            Assert.True(Instrument.Run(tf).result);
            // grep prints nothing once both touched files have been removed by the queued command.
            Assert.Equal(string.Empty, Instrument.Sh(Tal, "ls /home | grep garralia270app.00"));
        }

        [Fact]
        public void Control_service_stops_a_process()
        {
            Instrument.Sh(Tal, "pidof garralia270app || setsid garralia270app </dev/null >/dev/null 2>&1 &");
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddProcess("garralia270app");

            Assert.True(Instrument.Run(tf).result);
            // Leaves the process time to exit after the queue reports success, before pidof is
            // checked.
            Thread.Sleep(200);
            Assert.False(Instrument.AppRuns());
        }

        [Fact]
        public void Control_service_copies_a_file()
        {
            // Removes any copy from an earlier run, so cmp can only match a fresh copy.
            Instrument.Sh(Tal, "rm -f /home/copy.db");
            TransferForm tf = Instrument.Form(Instrument.Tallalin);
            tf.AddCopyTask("/home/static.db", "/home/copy.db");

            Assert.True(Instrument.Run(tf).result);
            // cmp -s prints nothing, so "same" appears only when both files are byte-for-byte
            // equal.
            Assert.Equal("same", Instrument.Sh(Tal, "cmp -s /home/static.db /home/copy.db && echo same"));
        }

        [Fact]
        public void Control_service_sets_the_clock_to_the_given_time()
        {
            // Called directly, not queued; the expected value is the given time as seconds since
            // the Unix epoch, counted as UTC.
            Instrument.Form(Instrument.Tallalin).SetTimeDate(new DateTime(2021, 6, 1, 12, 0, 0));

            Assert.Equal("1622548800", Instrument.Sh(Tal, "cat /var/lib/garralia/clock"));
        }

        [Fact]
        public void Ssh_with_a_wrong_password_fails_the_queue()
        {
            // a 340 reached without SetDeviceFamily: the system command logs in with the 2xx password
            TransferForm tf = Instrument.Form(Instrument.Garralia340);
            tf.AddSystemCommandScp("/sbin/garralia280stop", false);

            (bool result, string status) = Instrument.Run(tf);
            Assert.False(result);
            // The SSH login error is expected to reach the form's last status.
            Assert.Contains("Permission denied", status);
        }

        [Fact]
        public void Control_service_without_a_reply_fails_the_command()
        {
            // a device that takes the run-command request and then never answers
            TcpListener listener = new TcpListener(IPAddress.Loopback, 3491);
            listener.Start();
            Thread device = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Each connection is read once, up to 100 bytes, and answered with one
                        // fixed reply; nothing more is ever sent, and the form must report a
                        // missing acknowledgement.
                        Socket s = listener.AcceptSocket();
                        s.Receive(new byte[100]);
                        s.Send(new byte[] { 2, 0, 6, 0x35, 0, 3 });
                    }
                }
                catch (SocketException)
                {
                }
            });
            // Background, so the blocked accept cannot keep the test process alive; the loop ends
            // only on a SocketException.
            device.IsBackground = true;
            device.Start();
            try
            {
                TransferForm tf = Instrument.Form("127.0.0.1");
                tf.AddCommand("rm /home/garralia270app.*");

                (bool result, string status) = Instrument.Run(tf);
                Assert.False(result);
                Assert.Equal("No run command ack message received", status);
            }
            finally
            {
                // In finally so the port is released even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
