using System.Configuration;

namespace TankTest.BAL.Properties
{
    /// <summary>
    /// Application settings of TankTest.BAL; a value not set in the application's configuration
    /// takes its default.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Keeps a read-only copy of each built-in template in the templates' Backup folder.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool UseTemplateRescueFolder
        {
            get { return (bool)this["UseTemplateRescueFolder"]; }
        }
    }
}
