using System;

namespace MelviVik.TALLALIN.Synchronisation.Messages
{
    /// <summary>The instrument's key bits (feature flags); bit 20 is the web-service key.</summary>
    public class KeyBitInfo
    {
        public bool[] p_KeyBit { get; set; }
    }

    /// <summary>One EEPROM block to read or write: address, length and the bytes.</summary>
    public class ParameterInfo
    {
        public ParameterInfo(int address, int length, bool readAction)
        {
            p_address = address;
            p_length = length;
            p_readAction = readAction;
        }

        public int p_address { get; }
        public int p_length { get; }
        public bool p_readAction { get; }
        public byte[] p_data { get; set; }
        public bool p_valid { get; set; }
    }

    /// <summary>Battery identity kept in page 3 of the battery monitor.</summary>
    public class BatteryInfo
    {
        public int p_serialNr { get; set; }
        public int p_version { get; set; }
        public int p_capacity { get; set; }
    }

    /// <summary>Battery charge parameters (the stored values are fixed).</summary>
    public class BatteryChargeParameters
    {
    }

    /// <summary>Calibration and compensation data of the measuring stages.</summary>
    public class CompensationInfo
    {
        /// <summary>0 selects the amplifier block, any other value the standard band.</summary>
        public int p_upperFrequency { get; set; }
        public byte p_signature { get; set; }
        public float p_stage1Ch1Amp0dB { get; set; }
        public float p_stage1Ch1Amp30dB { get; set; }
        public float p_stage1Ch2Amp0dB { get; set; }
        public float p_stage1Ch2Amp30dB { get; set; }
        public float p_stage1Ch3Amp0dB { get; set; }
        public float p_stage1Ch3Amp30dB { get; set; }
        public float p_stage2Amp0dB { get; set; }
        public float p_stage2Amp10dB { get; set; }
        public float p_stage2Amp20dB { get; set; }
        public float p_stage2Amp30dB { get; set; }
        public float p_stage3Amp0dB { get; set; }
        public float p_stage3Amp10dB { get; set; }
        public float p_stage3Amp20dB { get; set; }
        public float p_stage3Amp30dB { get; set; }
        public float p_mixer { get; set; }
        public int p_pot1 { get; set; }
        public int p_pot2 { get; set; }
        public DateTime p_current_calibration { get; set; }
        public DateTime p_next_calibration { get; set; }
    }

    /// <summary>Usage counters of the instrument.</summary>
    public class StatisticsInfo
    {
        public byte p_signature { get; set; }
        public int p_bootup { get; set; }
        public int p_uptime { get; set; }
        public int p_nrMeasurements { get; set; }
    }
}
