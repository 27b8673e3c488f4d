/*
 * Plain data holder for a device's identity, Firmware, Fpga and Kernel numbers, PCB details and
 * calibration dates. It implements IDeviceInformation with auto-properties only, so every value is
 * stored exactly as given.
 */
using System;
using System.Xml.Serialization;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    /// <summary>
    /// XML serialization of this type uses the namespace set here, so changing it changes the XML
    /// produced.
    /// </summary>
    [XmlType(Namespace = "http://www.vendor.example/common/schemas/tallalin/TankTest/DeviceInformation")]
    public class DeviceInformation : IDeviceInformation
    {
        public virtual int Id { get; set; }
        public virtual int Firmware { get; set; }
        public virtual int Fpga { get; set; }
        public virtual int Kernel { get; set; }
        public virtual long EquipmentNr { get; set; }
        public virtual int PcbNr { get; set; }
        public virtual long PcbId { get; set; }
        public virtual int PcbIssue { get; set; }
        public virtual int Spare { get; set; }
        public virtual DateTime CalibrationDate { get; set; }
        public virtual DateTime CalibratedTillDate { get; set; }
        public virtual DateTime CreationDate { get; set; }
    }
}
