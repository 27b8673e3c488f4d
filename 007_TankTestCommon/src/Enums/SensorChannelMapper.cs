/*
 * Static lookup from a sensor soft id string to its SensorChannel.
 * MeasurementBase.GetSensorChannel reads it whenever SensorSoftId is set, and ids that are not
 * listed give SensorChannel.Undefined.
 */
using System.Collections.Generic;

namespace TankTest.Common.Enums
{
    public static class SensorChannelMapper
    {
        /// <summary>
        /// Keys use the dictionary's default ordinal, case-sensitive string comparison, so "0x0212"
        /// matches but "0X0212" or "0x212" does not. Adding a key that is already present throws
        /// when the class is first initialized.
        /// </summary>
        public static readonly Dictionary<string, SensorChannel> All = new Dictionary<string, SensorChannel>()
        {
            //Black:0x0212, Red:0x0213
            // GEM1.x
            {"0x0212", SensorChannel.Black},
            {"0x0213", SensorChannel.Red},
            // GARRALIA260
            {"0x0612", SensorChannel.Black},
            {"0x0613", SensorChannel.Red},
            {"0x0512", SensorChannel.Black},
            {"0x0513", SensorChannel.Red},
            {"0x0312", SensorChannel.Black},
            {"0x0313", SensorChannel.Red},
            {"0x0412", SensorChannel.Black},
            {"0x0413", SensorChannel.Red},
            // TALLALIN/280/340
            {"0x0214", SensorChannel.Black},
            {"0x0215", SensorChannel.Red},
            {"0x0614", SensorChannel.Black},
            {"0x0615", SensorChannel.Red},
            {"0x0514", SensorChannel.Black},
            {"0x0515", SensorChannel.Red},
            {"0x0314", SensorChannel.Black},
            {"0x0315", SensorChannel.Red},
            {"0x0414", SensorChannel.Black},
            {"0x0415", SensorChannel.Red},
            // GARRALIA240
            {"0x0228", SensorChannel.Black},
            {"0x0328", SensorChannel.Black},
            {"0x0329", SensorChannel.Red},
        };
    }
}
