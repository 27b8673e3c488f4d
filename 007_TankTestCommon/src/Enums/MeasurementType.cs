namespace TankTest.Common.Enums
{
    /*
     *  Distinguishes between the Sensors that can be measured
     *  See TankTest.Resources.DeviceDatabase.hbmMigrations.cs Migration13 for explanation
     *  Black sensor always measures the Acoustic Emission signal, which means the difference
     *  from the noise floor (static signal) is the acoustic emission signal caused by the liquid contents of the tank;
     *  the red sensor, unless it is part of a Double-Layer tank, always measures the ambient noise,
     *  which can be temperature characteristics, powercables, etc... (corresponds with US_STATIC sensor from GEM1+/GARRALIA260). 
     */
    public enum MeasurementType
    {
        /// <summary>
        /// Zero is Undefined, so an unset measurement reads as Undefined.
        /// </summary>
        Undefined = 0,
        USStatic = 1,
        USDynamic = 2
    }
    
    /// <summary>
    /// In MeasurementBase this is derived from SensorSoftId via SensorChannelMapper. IDs that are
    /// not mapped stay Undefined.
    /// </summary>
    public enum SensorChannel
    {
        Undefined = 0,
        Black = 1,
        Red = 2
    }
}
