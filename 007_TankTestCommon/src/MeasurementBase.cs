/*
 * Concrete measurement record implementing IMeasurementBase. Besides storing plain values, it
 * derives two things. Setting SensorSoftId looks the id up in SensorChannelMapper and overwrites
 * SensorChannel. DurationAsString formats DurationInSeconds as minutes and seconds. A later direct
 * assignment to SensorChannel replaces the derived value, so the order in which properties are
 * filled decides which channel is kept.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using TankTest.Common.Helpers;
using TankTest.Common.Interfaces;
using TankTest.Common.Enums;

namespace TankTest.Common
{
    [XmlType(Namespace = "http://www.vendor.example/common/schemas/tallalin/TankTest/MeasurementBase")]
    public class MeasurementBase : IMeasurementBase
    {
        public virtual int Id { get; set; }
        public virtual DateTime RecordedOn { get; set; } //Datetime format "yyyy-MM-dd HH:mm:ss"
        public virtual int TreeNodeId { get; set; }
        public virtual int DeviceSerialNr { get; set; }
        public virtual int SensorSerialNr { get; set; }
        public virtual float MaxRms { get; set; }
        public virtual float PeakRms { get; set; }
        public virtual float Rms { get; set; }
        public virtual int Amplification { get; set; }
        public virtual int Filter { get; set; }
        public virtual int Mixer { get; set; }
        public virtual int SampleRate { get; set; }
        public virtual int DurationInSeconds { get; set; }
        public virtual DateTime EquipmentCalibrationDate { get; set; }
        public virtual DateTime SensorCalibrationDate { get; set; }

        /*
         * AMD values in uV/V. Corresponds internally to Black: 0x1, Red: 0x2
         * Informal notation Black:0x12, Red:0x13 in GEM1+ and TankTest view
         */
        protected virtual string _SensorSoftId { get; set; }
        public virtual string SensorSoftId {
            get { return _SensorSoftId; }
            set
            {
                _SensorSoftId = value;
                // This runs on every set, including null, which resets the channel to Undefined.
                // GetSensorChannel reads the new id back through the getter, so the backing value
                // must be assigned first.
                SensorChannel = GetSensorChannel();
            }
        }
        public virtual MeasurementCategory MeasurementCategory { get; set; }
        public virtual MeasurementType MeasurementType { get; set; }
        public virtual SensorChannel SensorChannel { get; set; }
        public virtual bool Selected { get; set; }
        public virtual string FilePath { get; set; }     // from sqlite BLOB data

        public virtual string GetFileName()
        {
            // Strips the directory part, so "C:\Data\x.dat" gives "x.dat"; a null FilePath gives
            // null.
            return Path.GetFileName(FilePath); 
        }
        public virtual string DurationAsString
        {
            get 
            { 
                // Shows whole minutes and the remaining seconds. 125 s gives "2m 5s", 45 s gives
                // "45s", and 3725 s gives "62m 5s".
                var result = ""; 
                var t = GetDurationAsTimeSpan();
                if (t.TotalMinutes >= 1) result += (int)t.TotalMinutes + "m ";
                result += t.Seconds + "s";
                return result; 
            }
        }
        public virtual TimeSpan GetDurationAsTimeSpan()
        {
            // Seconds beyond 59 roll into minutes and hours, so 3725 gives 01:02:05.
            return new TimeSpan(0, 0, 0, DurationInSeconds); //hh:mm:ss
        }
        public virtual SensorChannel GetSensorChannel()
        {
            var channel = SensorChannel.Undefined;
            // The null check must come first because Dictionary.ContainsKey throws on a null key;
            // ids that are not in the map also fall through to Undefined.
            if (SensorSoftId != null && SensorChannelMapper.All.ContainsKey(SensorSoftId))
            {
                channel = SensorChannelMapper.All[SensorSoftId];
            }
            return channel;
        }
        public override string ToString()
        {
            // The long time string uses the current thread culture and drops the date, so the
            // result reads like "7. 3:15:20 PM" under en-US.
            return Id + ". " + RecordedOn.ToLongTimeString();
        }

        // do NOT remove: used by DeviceDatabaseExport, see hbmResourceDeviceDatabase.cs
        public virtual string RMSValues { get; set; }
    }
}
