using System.Net.Sockets;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;

namespace GARRALIA2xxDriverInstallation
{
    public static class DeviceDetection
    {
        private const int SSH_PORT = 22;

        /// <summary>
        /// True when the family's address (Utils.GetDeviceIPAdresse) accepts a connection on its SSH
        /// port within a second.
        /// </summary>
        public static bool IsDeviceConnected(DeviceFamilyType family)
        {
            string address = Utils.GetDeviceIPAdresse(family);
            if (string.IsNullOrEmpty(address))
                return false;

            try
            {
                using (TcpClient client = new TcpClient())
                {
                    return client.ConnectAsync(address, SSH_PORT).Wait(1000) && client.Connected;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
