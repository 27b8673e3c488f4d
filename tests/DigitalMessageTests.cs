/*
 * Runs DigitalMessageTransfer against instruments at the Instrument addresses, writing each kind
 * of stored record and reading it back. Device builds each transfer object and falls back to the
 * GARRALIA340 address when none is given. Write-then-read tests check the written fields and also
 * a signature byte that the read fills in. The xUnit collection "Instrument" is shared with
 * KeyUploadTests, so tests that change the same instruments never run in parallel.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using GARRALIA.SharedClasses;
using MelviVik.TALLALIN.Synchronisation;
using MelviVik.TALLALIN.Synchronisation.Messages;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>DigitalMessageTransfer's EEPROM and 1-Wire jobs against the stand-in instruments.</summary>
    [Collection("Instrument")]
    public class DigitalMessageTests
    {
        static DigitalMessageTransfer Device(string address = null) => new DigitalMessageTransfer(address ?? Instrument.Garralia340);

        [Theory]
        [InlineData(true)]   // the TALLALIN stand-in has the web-service key
        [InlineData(false)]  // the GARRALIA340 stand-in has not
        public void Key_bit_20_tells_the_web_service_key(bool tallalin)
        {
            KeyBitInfo keys = new KeyBitInfo();
            // ReadKeyBitInformation fills the passed KeyBitInfo in place rather than returning a
            // new one.
            Device(tallalin ? Instrument.Tallalin : Instrument.Garralia340).ReadKeyBitInformation(keys);

            Assert.Equal(tallalin, keys.p_KeyBit[20]);
            // and no connection to the control service is left open
            IPEndPoint control = new IPEndPoint(IPAddress.Parse(tallalin ? Instrument.Tallalin : Instrument.Garralia340), 3491);
            // GetActiveTcpConnections lists this machine's TCP connections, so only connections
            // opened from the test host are seen.
            Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Equals(control) && c.State == TcpState.Established);
        }

        [Fact]
        public void Device_information_written_is_read_back()
        {
            DigitalMessageTransfer dmt = Device();
            GARRALIADeviceInfo info = new GARRALIADeviceInfo();
            // Reading first fills the record from the instrument, so the write sends the other
            // fields back unchanged and only the three set below differ.
            dmt.ReadDeviceInformation(ref info);
            info.p_PcbNr = 340999;
            info.p_EquipmentNr = 4000001;
            info.p_BatchYear = 24;
            dmt.WriteDeviceInformation(info);

            GARRALIADeviceInfo read = new GARRALIADeviceInfo();
            dmt.ReadDeviceInformation(ref read);
            Assert.Equal((340999, 4000001L, 24), (read.p_PcbNr, read.p_EquipmentNr, read.p_BatchYear));
            // p_PcbSerialId is not changed, so it must come back as the value read before the
            // write.
            Assert.Equal(info.p_PcbSerialId, read.p_PcbSerialId);
        }

        [Fact]
        public void Battery_information_written_is_read_back()
        {
            Device().WriteBatteryInformation(new BatteryInfo { p_serialNr = 0x12345678, p_version = 3, p_capacity = 3100 });

            BatteryInfo read = new BatteryInfo();
            // A second Device() call gives a new transfer object, so the values must come from the
            // instrument and not from the writer object.
            Device().ReadBatteryInformation(read);
            Assert.Equal((0x12345678, 3, 3100), (read.p_serialNr, read.p_version, read.p_capacity));
        }

        [Fact]
        public void Battery_charge_parameters_are_stored()
        {
            // This only checks that the call throws nothing; no stored value is read back.
            Assert.Null(Record.Exception(() => Device().StoreBatteryChargeParameters(new BatteryChargeParameters())));
        }

        [Theory]
        [InlineData(20000)] // standard band and mixer
        [InlineData(0)]     // amplifiers
        public void Compensation_written_is_read_back(int upperFrequency)
        {
            DigitalMessageTransfer dmt = Device();
            // The frequency is set before each read, on both records, so the frequency case is in
            // place when the instrument is queried.
            CompensationInfo comp = new CompensationInfo { p_upperFrequency = upperFrequency };
            dmt.ReadCompensationInformation(ref comp);
            comp.p_stage1Ch2Amp30dB = 4.25f;
            comp.p_stage3Amp30dB = -1.5f;
            // With upperFrequency 0 the mixer value written is 0, otherwise 0.625. The final
            // assertion compares against whichever value was chosen.
            comp.p_mixer = upperFrequency == 0 ? 0f : 0.625f;
            dmt.WriteCompensationInformation(comp);

            CompensationInfo read = new CompensationInfo { p_upperFrequency = upperFrequency };
            dmt.ReadCompensationInformation(ref read);
            // Besides the written gains, the read must set signature byte 17.
            Assert.Equal(((byte)17, 4.25f, -1.5f, comp.p_mixer), (read.p_signature, read.p_stage1Ch2Amp30dB, read.p_stage3Amp30dB, read.p_mixer));
        }

        [Fact]
        public void Virtual_ground_pots_written_are_read_back()
        {
            DigitalMessageTransfer dmt = Device();
            // 0x0301 and 0x0402 have different high and low bytes, so swapped bytes (0x0103,
            // 0x0204) would fail the check.
            dmt.WriteVirtualGroundCompensationInformation(new CompensationInfo { p_pot1 = 0x0301, p_pot2 = 0x0402 });

            CompensationInfo read = new CompensationInfo();
            dmt.ReadVirtualGroundCompensation(ref read);
            Assert.Equal((0x0301, 0x0402), (read.p_pot1, read.p_pot2));
        }

        [Fact]
        public void Statistics_written_are_read_back()
        {
            DigitalMessageTransfer dmt = Device();
            // 70000 is above 65535, so p_bootup must be stored in more than 16 bits to come back
            // intact.
            dmt.WriteStatisticsInformation(new StatisticsInfo { p_bootup = 70000, p_uptime = 123456, p_nrMeasurements = 99 });

            StatisticsInfo read = new StatisticsInfo();
            dmt.ReadStatisticsInformation(ref read);
            // The read must also set signature byte 16 for the statistics record.
            Assert.Equal(((byte)16, 70000, 123456, 99), (read.p_signature, read.p_bootup, read.p_uptime, read.p_nrMeasurements));
        }

        [Fact]
        public void Temperature_is_read()
        {
            // This uses the TALLALIN address instead of the default. The value arrives through the
            // out parameter.
            Device(Instrument.Tallalin).ReadTemperature(out float temperature);

            Assert.Equal(23.5f, temperature);
        }

        [Fact]
        public void Parameter_queue_runs_its_writes()
        {
            DigitalMessageTransfer dmt = Device();
            // The three bytes are taken low byte first: 0x39 + 0x30·256 = 57 + 12288 = 12345,
            // which the statistics read must then report as p_bootup.
            dmt.AddWriteParameterRequest(33, 3, new byte[] { 0x39, 0x30, 0x00 });
            dmt.AddReadParameterRequest(32, 16);
            dmt.ReadParameterQueue();

            StatisticsInfo read = new StatisticsInfo();
            dmt.ReadStatisticsInformation(ref read);
            Assert.Equal(12345, read.p_bootup);
        }

        [Fact]
        public void Parameter_queue_fails_without_an_instrument()
        {
            DigitalMessageTransfer dmt = Device("127.0.0.9"); // no instrument answers here
            dmt.AddReadParameterRequest(32, 16);

            // Assert.Throws<Exception> passes only for exactly Exception, not a subclass, so
            // ReadParameterQueue must throw a plain Exception.
            Assert.Throws<Exception>(() => dmt.ReadParameterQueue());
        }
    }
}
