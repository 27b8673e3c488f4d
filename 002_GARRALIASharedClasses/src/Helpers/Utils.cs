/*
 * Maps each device family to a shared settings group and reads that group's address, user or
 * password from appSettings. The three public getters differ only in the key prefix they pass to
 * GetSetting.
 */
using System.Configuration;
using GARRALIA.SharedClasses.Enums;

namespace GARRALIA.SharedClasses.Helpers
{
    /// <summary>
    /// Address, user and password of each device family, read from the program's appSettings
    /// (DeviceAddress_&lt;group&gt;, DeviceUser_&lt;group&gt;, DevicePassword_&lt;group&gt;).
    /// </summary>
    public static class Utils
    {
        public static string GetDeviceIPAdresse(DeviceFamilyType family)
        {
            return GetSetting("DeviceAddress_", family);
        }

        public static string GetDeviceUser(DeviceFamilyType family)
        {
            return GetSetting("DeviceUser_", family);
        }

        public static string GetDevicePwd(DeviceFamilyType family)
        {
            return GetSetting("DevicePassword_", family);
        }

        /// <summary>
        /// Null for a family without a network address (Checker, Unknown).
        /// </summary>
        private static string GetSetting(string prefix, DeviceFamilyType family)
        {
            // Several families share one group. For example, GetDevicePwd(GARRALIA27x) reads
            // DevicePassword_GARRALIA2xx, and GARRALIA300 reads DevicePassword_RAPsodyBox.
            switch (family)
            {
                case DeviceFamilyType.TALLALIN:
                case DeviceFamilyType.GARRALIA2xx:
                case DeviceFamilyType.GARRALIA27x:
                case DeviceFamilyType.Family_GARRALIA2xxs:
                    // AppSettings returns null for a key missing from the configuration, the same
                    // result as an unmapped family.
                    return ConfigurationManager.AppSettings[prefix + "GARRALIA2xx"];
                case DeviceFamilyType.GARRALIA340:
                    return ConfigurationManager.AppSettings[prefix + "GARRALIA340"];
                // Rapsody has the same enum value as RAPsodyBox, so it lands here too.
                case DeviceFamilyType.RAPsodyBox:
                case DeviceFamilyType.GARRALIA300:
                    return ConfigurationManager.AppSettings[prefix + "RAPsodyBox"];
                default:
                    return null;
            }
        }
    }
}
