namespace MelviVik.SystemConfig
{
    /// <summary>
    /// User options, stored as XML by SysConfigBusinessLogic.
    /// </summary>
    public class OptionsSetting
    {
        public bool ForceUpdate { get; set; }
    }
}
