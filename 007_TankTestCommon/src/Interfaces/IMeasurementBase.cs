/*
 * Contract for one recorded sensor measurement: tree node, device and sensor ids, category, type
 * and channel, RMS readings, amplification, filter, mixer and sample-rate settings, duration and
 * calibration dates. In MeasurementBase, SensorChannel is derived when SensorSoftId is set, and
 * DurationAsString is computed from DurationInSeconds, which is why it has no setter.
 */
using System;
using TankTest.Common.Enums;

namespace TankTest.Common.Interfaces
{
    public interface IMeasurementBase
    {
        int Id { get; set; }
        DateTime RecordedOn { get; set; }
        int TreeNodeId { get; set; }
        int DeviceSerialNr { get; set; }
        int SensorSerialNr { get; set; }
        string SensorSoftId { get; set; }
        MeasurementCategory MeasurementCategory { get; set; }
        MeasurementType MeasurementType { get; set; }
        // Distinguishes between Black and Red.
        SensorChannel SensorChannel { get; set; }
        float MaxRms { get; set; }
        float PeakRms { get; set; }
        float Rms { get; set; }
        int Amplification { get; set; }
        int Filter { get; set; }
        int Mixer { get; set; }
        int SampleRate { get; set; }
        int DurationInSeconds { get; set; }
        DateTime EquipmentCalibrationDate { get; set; }
        DateTime SensorCalibrationDate { get; set; }
        bool Selected { get; set; }

        string DurationAsString { get; }
        string RMSValues { get; set; }
    }
}
