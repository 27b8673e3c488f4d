/*
 * Holds one battery record as public fields: five integers, then four floats for power, voltage,
 * current and temperature.
 */
using System;

namespace WelreDor
{
    public struct BatteryInfo
    {
       public Int32 serial;
       public Int32 eq_num;
       public Int32 capacity;
       public Int32 status;
       public Int32 level;
       public float power;
       public float voltage;
       public float current;
       public float temperature;
    }
}
