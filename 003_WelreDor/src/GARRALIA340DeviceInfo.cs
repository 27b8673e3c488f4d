/*
 * Stores a device's details on top of the shared GARRALIADeviceInfo base: version strings for
 * firmware, the update package, Bluetooth and several components and databases, plus status flags,
 * a MAC address, a time zone and a backlight level. Each property reads and writes its own private
 * field directly, with no side effects. The backlight setter is the only one that checks its
 * input, keeping stored values within 1 to 10. Nothing here fetches or validates the other values,
 * so callers are responsible for filling them in.
 */
using GARRALIA.SharedClasses;

namespace WelreDor
{
    public class GARRALIA340DeviceInfo : GARRALIADeviceInfo
    {
        /// <summary>
        /// Held as an int rather than a bool, so callers may store values other than 0 and 1, and
        /// nothing in this class restricts them.
        /// </summary>
        private int m_Is_bluetooth_enabled;
        private string m_FirmwareVersionAsString;
        private string m_UpdatePackageVersionAsString;
        private string m_Mac_address;
        private bool m_Calibrated;
        private string m_BluetoothVersion;
        private string m_Libstd_version;
        private string m_Welredor_version;
        private string m_Garralia280BatteryMonitor_version;
        private string m_Screenremoteapp_version;
        private string m_Garralia280_db_version;
        private string m_Garralia280sensor_db_version;
        private string m_Garralia280config_db_version;
        private bool m_ServerIsRunning;
        private bool m_GARRALIA340IsPlugged;
        /// <summary>
        /// Plain int with no range check, so any value assigned through p_Timezone is stored as
        /// given.
        /// </summary>
        private int m_Timezone;
        /// <summary>
        /// The field starts at the default int value 0, which lies outside the 1 to 10 range the
        /// setter enforces, so p_Backlight returns 0 until it is first assigned.
        /// </summary>
        private int m_Backlight;

        public int p_Is_bluetooth_enabled
        {
            get { return m_Is_bluetooth_enabled; }
            set { m_Is_bluetooth_enabled = value; }
        }

        public string p_FirmwareVersionAsString
        {
            get { return m_FirmwareVersionAsString; }
            set { m_FirmwareVersionAsString = value; }
        }

        public string p_UpdatePackageVersionAsString
        {
            get { return m_UpdatePackageVersionAsString; }
            set { m_UpdatePackageVersionAsString = value; }
        }

        public string p_Mac_address
        {
            get { return m_Mac_address; }
            set { m_Mac_address = value; }
        }

        public bool p_Calibrated
        {
            get { return m_Calibrated; }
            set { m_Calibrated = value; }
        }

        public string p_BluetoothVersion
        {
            get { return m_BluetoothVersion; }
            set { m_BluetoothVersion = value; }
        }

        public string p_Libstd_version
        {
            get { return m_Libstd_version; }
            set { m_Libstd_version = value; }
        }

        public string p_Welredor_version
        {
            get { return m_Welredor_version; }
            set { m_Welredor_version = value; }
        }

        public string p_Garralia280BatteryMonitor_version
        {
            get { return m_Garralia280BatteryMonitor_version; }
            set { m_Garralia280BatteryMonitor_version = value; }
        }

        public string p_Screenremoteapp_version
        {
            get { return m_Screenremoteapp_version; }
            set { m_Screenremoteapp_version = value; }
        }

        public string p_Garralia280_db_version
        {
            get { return m_Garralia280_db_version; }
            set { m_Garralia280_db_version = value; }
        }

        public string p_Garralia280sensor_db_version
        {
            get { return m_Garralia280sensor_db_version; }
            set { m_Garralia280sensor_db_version = value; }
        }

        public string p_Garralia280config_db_version
        {
            get { return m_Garralia280config_db_version; }
            set { m_Garralia280config_db_version = value; }
        }

        public bool p_ServerIsRunning
        {
            get { return m_ServerIsRunning; }
            set { m_ServerIsRunning = value; }
        }

        public bool p_GARRALIA340IsPlugged
        {
            get { return m_GARRALIA340IsPlugged; }
            set { m_GARRALIA340IsPlugged = value; }
        }

        public int p_Timezone
        {
            get { return m_Timezone; }
            set { m_Timezone = value; }
        }

        public int p_Backlight
        {
            get { return m_Backlight; }
            set
            {
                // Both ends of the range are inclusive, so 1 and 10 are kept as given.
                bool valOK = ((1 <= value) && (value <= 10));
                // Out-of-range input is replaced by 6 rather than rejected: setting 0 or 11 stores
                // 6, while setting 7 stores 7.
                m_Backlight = valOK ? value : 6;
            }
        }


    }
}
