/*
 * Contract holding SoftwareID, major and minor software version, SQLiteVersion, SerialNumber,
 * Spare and DevDate as settable values.
 */
using System;

namespace TankTest.Common.Interfaces
{
    public interface IPCInformation
    {
        int Id { get; set; }
        int SoftwareID { get; set; }
        int SoftwareMajor { get; set; }
        int SoftwareMinor { get; set; }
        int SQLiteVersion { get; set; }
        int Spare { get; set; }
        int SerialNumber { get; set; }
        DateTime DevDate { get; set; }
    }
}
