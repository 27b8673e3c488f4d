/*
 * Reads the device's version files over SSH and turns them into a GARRALIA340DeviceInfo or a JSON
 * string, and waits for the device to come up. Each call to RunCommand opens its own SSH session
 * with the address, user and password that Utils gives for GARRALIA340, runs one command, and
 * always closes the session. WaitForDevicePowerOn races a timer task against a polling task
 * through two TaskCompletionSources, and blocks until the polling task sets the result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Xml;
using FSM.DotNetSSH;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using GARRALIA2xxDriverInstallation;
using WelreDor;

namespace MelviVik.GARRALIADevice
{
    /// <summary>
    /// Reads the application versions of a connected GARRALIA340 over SSH: the firmware version
    /// from its information file, the update package version from the package's log.
    /// </summary>
    public class GARRALIA340Client
    {
        private const string APP_INFO_FILE = "/var/garralia280info/sdtappInfo.xml";
        private const string UPDATE_PACKAGE_VERSION_FILE = "/var/garralia280info/Log/updatePackageVersion.log";

        public GARRALIA340DeviceInfo p_device340Info { get; set; }

        public GARRALIA340DeviceInfo GetGARRALIA340AppVersion()
        {
            GARRALIA340DeviceInfo info = new GARRALIA340DeviceInfo();
            info.p_DeviceType = DeviceType.deviceGT340;

            XmlDocument appInfo = new XmlDocument();
            // LoadXml throws when the command output is not well-formed XML, and when the
            // attribute is absent SelectSingleNode returns null, so reading Value throws.
            appInfo.LoadXml(RunCommand("cat " + APP_INFO_FILE));
            info.p_FirmwareVersionAsString = appInfo.SelectSingleNode("/Device/Information/FirmwareVersion/@Value").Value;

            // The log holds "<package name>#<version>".
            string packageVersion = RunCommand("cat " + UPDATE_PACKAGE_VERSION_FILE).Trim();
            // For "pkg#1.2.3", IndexOf gives 3 and Substring(4) gives "1.2.3"; without a '#',
            // IndexOf gives -1 and Substring(0) keeps the whole trimmed line.
            info.p_UpdatePackageVersionAsString = packageVersion.Substring(packageVersion.IndexOf('#') + 1);

            return info;
        }

        public string GetGARRALIA340AppsInfoToJSONString(GARRALIA340DeviceInfo info)
        {
            Dictionary<string, string> apps = new Dictionary<string, string>();
            apps["firmware"] = info.p_FirmwareVersionAsString;
            apps["updatePackage"] = info.p_UpdatePackageVersionAsString;
            // Produces {"firmware":"…","updatePackage":"…"} with the two keys in insertion order.
            return new JavaScriptSerializer().Serialize(apps);
        }

        /// <summary>
        /// Waits until the device's SSH port answers, at most timeout seconds.
        /// </summary>
        public bool WaitForDevicePowerOn(uint timeout)
        {
            // tsc carries the answer and tscTimer only marks the deadline; neither is completed
            // here.
            TaskCompletionSource<bool> tsc = new TaskCompletionSource<bool>();
            TaskCompletionSource<bool> tscTimer = new TaskCompletionSource<bool>();
            WaitTimeout(timeout, tsc, tscTimer);
            WaitForDevice(tsc, tscTimer);
            // Result blocks the calling thread until the polling task sets tsc, which is at most
            // about the timeout plus one 500 ms sleep and one detection call.
            return tsc.Task.Result;
        }

        public void WaitTimeout(uint second, TaskCompletionSource<bool> tsc, TaskCompletionSource<bool> tscTimer)
        {
            // For a timeout of 30 the delay is 30000 ms, and then the deadline is marked.
            Task.Delay((int)second * 1000).ContinueWith(t => tscTimer.TrySetResult(true));
        }

        public void WaitForDevice(TaskCompletionSource<bool> tsc, TaskCompletionSource<bool> tscTimer)
        {
            Task.Run(() =>
            {
                // The deadline is checked before each poll, so a device found after it has passed
                // is reported as false.
                while (!tscTimer.Task.IsCompleted)
                {
                    if (DeviceDetection.IsDeviceConnected(DeviceFamilyType.GARRALIA340))
                    {
                        tsc.TrySetResult(true);
                        return;
                    }
                    Thread.Sleep(500);
                }
                // TrySetResult does not throw if tsc already holds a result.
                tsc.TrySetResult(false);
            });
        }

        private static string RunCommand(string command)
        {
            SshExec ssh = new SshExec(Utils.GetDeviceIPAdresse(DeviceFamilyType.GARRALIA340),
                Utils.GetDeviceUser(DeviceFamilyType.GARRALIA340), Utils.GetDevicePwd(DeviceFamilyType.GARRALIA340));
            string stdOut = string.Empty;
            string stdErr = string.Empty;
            try
            {
                ssh.Connect();
                // A non-zero exit code becomes an exception that carries the command's stderr
                // text; the finally block still closes the session.
                if (ssh.RunCommand(command, ref stdOut, ref stdErr) != 0)
                {
                    throw new SshTransferException(stdErr);
                }
                return stdOut;
            }
            finally
            {
                ssh.Close();
            }
        }
    }
}
