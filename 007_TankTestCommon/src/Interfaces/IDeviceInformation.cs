/*
 * Contract for device identity, Firmware, Fpga and Kernel numbers, PCB data and calibration dates;
 * DeviceInformation implements it with plain settable properties.
 */
using System;

namespace TankTest.Common.Interfaces
{
    public interface IDeviceInformation
    {
        int Id { get; set; }
        int Firmware { get; set; }
        int Fpga { get; set; }
        int Kernel { get; set; }
        long EquipmentNr { get; set; }
        int PcbNr { get; set; }
        long PcbId { get; set; }
        int PcbIssue { get; set; }
        int Spare { get; set; }
        DateTime CalibratedTillDate { get; set; }
        DateTime CalibrationDate { get; set; }
        DateTime CreationDate { get; set; }
    }
}
