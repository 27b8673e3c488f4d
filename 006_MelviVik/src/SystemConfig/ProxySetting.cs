namespace MelviVik.SystemConfig
{
    /// <summary>
    /// Proxy for FTP and web access, stored as XML by SysConfigBusinessLogic.
    /// </summary>
    public class ProxySetting
    {
        public bool ProxySettingsEnabled { get; set; }
        public string Address { get; set; }
        public string Port { get; set; }
    }
}
