using GARRALIA.SharedClasses.Enums;

namespace GARRALIA.SharedClasses
{
    /// <summary>
    /// Identity and versions of a connected device, as sent to the Extranet.
    /// </summary>
    public class GARRALIADeviceInfo
    {
        public long p_DeviceNr { get; set; }
        public long p_EquipmentNr { get; set; }
        public int p_PcbNr { get; set; }
        /// <summary>
        /// Decimal text of a 32-bit unsigned id; null until read.
        /// </summary>
        public string p_PcbSerialId { get; set; }
        public int p_PcbIssue { get; set; }
        public int p_BatchNr { get; set; }
        public int p_BatchMonth { get; set; }
        public int p_BatchYear { get; set; }
        public DeviceType p_DeviceType { get; set; }
        public int p_KernelVersionNo { get; set; }
        public int p_FpgaVersionNo { get; set; }
        public int p_FirmwareVersionNo { get; set; }
        public int p_WebServiceVersionNo { get; set; }
        public int p_UbootVersionNo { get; set; }
        public int p_FramVersion { get; set; }
        public int p_UpdatePackageVersionNo { get; set; }
        /// <summary>
        /// Versions of the device apps as JSON text.
        /// </summary>
        public string p_DeviceAppsVersionNo { get; set; }
        /// <summary>
        /// Firmware version of a checker (e.g. 3.1.450 as 31450).
        /// </summary>
        public int firmwareVersionNo { get; set; }
    }
}
