/*
 * Talks to a sensor over one serial port held in m_rs232, which every method here uses. Most
 * commands make the same round trip: readText drains pending input, send_data frames the payload
 * behind a five-byte header, a fixed delay gives the sensor time to answer, and readByte fills a
 * 256-byte buffer whose payload starts at index 5. The EEPROM helpers build on that round trip and
 * use one of two address layouts, picked by an oldFirmware flag. Update and LoadFile stream
 * firmware in 512-byte blocks, each acknowledged with "ACK", and send progress to a stored
 * UpdateChecker. Many commands catch and discard exceptions, so a failure often shows up as an
 * unchanged or zero result rather than a throw.
 */
using System;
using System.IO;
using System.Numerics;
using GARRALIA.SharedClasses.Enums;
using MelviVik.GARRALIAChecker;

namespace MelviVik
{
    public class CheckerCommunication
    {
        /// <summary>
        /// Read and written only through the portName property; the port actually in use is
        /// m_rs232.PortName.
        /// </summary>
        private string _portName;
        /// <summary>
        /// Set by IdentifySensor when the fallback "1" request is answered with text containing
        /// "SUCCESS", and reset to false at the start of each IdentifySensor call.
        /// </summary>
        private bool m_oldDevice = false;
        /// <summary>
        /// Used both as the size of every command and response buffer and as the divisor that
        /// splits send_data's 16-bit checksum into a high and a low byte.
        /// </summary>
        private const int GARRALIA_SERIAL_DATA_SIZE = 256;
        /// <summary>
        /// Every serial read and write goes through this one instance, created in the constructor;
        /// PortNameRS232, PortName and SerialPortName all report its PortName.
        /// </summary>
        private RS232 m_rs232 = null;
        /// <summary>
        /// Only the p_LockState property reads or writes it; none of the commands here change it.
        /// </summary>
        private LockState m_LockState;
        /// <summary>
        /// Mirrors what this class last did or was told: OpenPort, ClosePort and ModifyPortState
        /// set it, and it is not refreshed from the live port; IsOpen asks m_rs232 directly
        /// instead.
        /// </summary>
        private PortState m_PortState;
        /// <summary>
        /// Kept from the last Update call that passed a non-null checker, so later progress reports
        /// go to that checker; while it is null, UpdateProgressBar and modifyValueProgressbar do
        /// nothing.
        /// </summary>
        private UpdateChecker checkerUpdate;
        /// <summary>
        /// Copied from m_rs232 only when OpenPort fails; UpdateChecker reads it to choose between
        /// its two identification failure messages.
        /// </summary>
        private bool unauthorizedAccessPort = false;
        // list of COM port
        public string[] ListPortName
        {
            get { return RS232.ListComPort; }
        }
        public string PortNameRS232
        {
            get { return m_rs232.PortName; }
        }
        public bool UnauthorizedAccessPortCom
        {
            get
            {
                return this.unauthorizedAccessPort;
            }
        }
        public bool OldDevice
        {
            get { return m_oldDevice; }
            set { m_oldDevice = value; }
        }
        /// <summary>
        /// The sensor answered "1" from its bootloader: it has no application.
        /// </summary>
        public bool IsNoApp { get; set; }
        /// <summary>
        /// Same value as SerialPortName and PortNameRS232, the name held by m_rs232, not the
        /// separate portName field.
        /// </summary>
        public string PortName { get { return SerialPortName; } }
        /// <summary>
        /// Set when a flash started by GARRALIAChecker.UpdateChecker.UpdateFirmware(file) ends, and
        /// whether it succeeded.
        /// </summary>
        public bool UpdateFinish { get; set; }
        public bool SuccessUpdateFirmware { get; set; }
        public Action<string, bool> delegateConnectionBusy;
        public CheckerCommunication()
        {
            m_rs232 = new RS232();
            this.m_oldDevice = false;
        }
        /// <summary>
        /// open serial port
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudrate"></param>
        /// <returns></returns>
        public int OpenPort(string port, int baudrate)
        {
            // A result of 0 means the port opened; any other value is passed back unchanged after
            // recording whether the wrapper saw an access refusal.
            int res = m_rs232.openPort(port, baudrate);
            if (res == 0)
            {
                this.m_PortState = PortState.Opened;
                return res;
            }
            this.unauthorizedAccessPort = m_rs232.unauthorizedAccess;
            return res;
        }
        /// <summary>
        /// close serial port
        /// </summary>
        public void ClosePort(bool forceClose = false)
        {
            // m_PortState becomes Closed only when the wrapper returns 0; on any other result it
            // keeps its previous value.
            if (m_rs232.closePort(forceClose) == 0)
            {
                m_PortState = PortState.Closed;
            }            
        }
        /// <summary>
        /// close serial port without using ready signal.
        /// </summary>
        public void ClosePort_()
        {
            // Calls m_rs232.Close directly and leaves m_PortState untouched, so p_PortState can
            // still read Opened afterwards.
            m_rs232.Close();
        }
        private void delay_ms(int ms)
        {
            // Blocks the calling thread, and every round trip here waits this way, so a caller on
            // a UI thread stays frozen for the whole delay.
            System.Threading.Thread.Sleep(ms);
        }

        /// <summary>
        /// Get PCB serial number
        /// </summary>
        /// <returns></returns>
        public bool readUniqueID(ref string _pcbSerialId)
        {
            try
            {
                // Passed to send_data as the payload length, so command 0x01 goes out with one
                // zero byte as its payload.
                byte type = 0x01;
                byte[] buf = new byte[GARRALIA_SERIAL_DATA_SIZE];
                byte[] serialBytes = new byte[16];
                buf[0] = 0;
                // Drains anything already received so that the readByte below sees only this
                // command's reply.
                this.m_rs232.readText();
                send_data(0x01, buf, type);
                // Waits a full second, longer than the 100 to 250 ms other commands allow, before
                // reading the reply.
                this.delay_ms(1000);
                m_rs232.readByte(ref buf);
                // The three checks expect the reply to open with the same header send_data builds:
                // start byte 0xAA, the echoed command 0x01 and a length of 0x10, matching the 16
                // ID bytes read from buf[5..20].
                if (buf[0] != 0xAA)
                {
                    return false;
                }
                if (buf[1] != 0x01)
                {
                    return false;
                }
                if (buf[2] != 0x10)
                {
                    return false;
                }
                // Reverses buf[5..20] into serialBytes. BigInteger reads its array least significant
                // byte first, so buf[20] ends up as the lowest byte and buf[5] as the highest.
                for (int i = 15; i >= 0; i--)
                {
                    serialBytes[i] = (buf[20 - (i)]);
                }

                BigInteger temp = new BigInteger(serialBytes);
                // Example: if buf[5..19] are zero and buf[20] is 0x01, the value is 1, "X16" gives
                // sixteen hex digits 0000000000000001, and PadLeft widens that to 32 characters.
                // When a header check fails, _pcbSerialId keeps the value the caller passed in.
                _pcbSerialId = temp.ToString("X16").PadLeft(32,'0');                
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Read Firmware Version
        /// </summary>
        /// <returns> Firmware Version</returns>
        public int readMajorFirmwareVersion()
        {
            byte type = 0x01;
            byte[] buf = new byte[GARRALIA_SERIAL_DATA_SIZE];

            buf[0] = 0;
            this.m_rs232.readText();
            send_data(0xBE, buf, type);
            delay_ms(100);
            m_rs232.readByte(ref buf);
            // Returns the first payload byte, the one right after the five-byte header.
            return buf[5];
        }


        public int readMinorFirmwareVersion()
        {
            byte type = 0x01;
            byte[] buf = new byte[GARRALIA_SERIAL_DATA_SIZE];

            buf[0] = 0;
            this.m_rs232.readText();
            send_data(0xBF, buf, type);
            delay_ms(100);
            m_rs232.readByte(ref buf);
            // Same round trip as readMajorFirmwareVersion, but with command 0xBF.
            return buf[5];
        }

        public int readFirmwareVersion()
        {
            Int32 revision;
            byte type = 0x01;
            byte[] buf = new byte[GARRALIA_SERIAL_DATA_SIZE];

            buf[0] = 0;
            this.m_rs232.readText();
            send_data(0x02, buf, type);
            delay_ms(100);
            m_rs232.readByte(ref buf);

            // The four payload bytes are taken most significant first: 01 02 03 04 at buf[5..8]
            // gives 0x01020304.
            revision = buf[8] + (buf[7] << 8) + (buf[6] << 16) + (buf[5] << 24);
            return revision;
        }

        /// <summary>
        /// Read issue number from EEPROM
        /// </summary>
        /// <returns></returns>
        public uint readIssue(bool oldFirmware)
        {
            // A single byte, read from address 0x09 with old firmware and from 0x20 otherwise; if
            // readEEPROM fails before copying, the byte stays 0 and so does the result.
            byte[] data = new byte[1];
            if (oldFirmware)
            {
                readEEPROM(0x09, ref data, 1);
            }
            else
            {
                readEEPROM(0x20, ref data, 1);
            }   return data[0];
        }

        public void readEEPROM(byte address, ref byte[] data, byte length)
        {
            try
            {
                // Two-byte request: array[0] holds the byte count and array[1] the address, sent
                // as command 0x10 with payload length 2.
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                array[1] = address;
                array[0] = length;
                m_rs232.readText();
                send_data(0x10, array, 0x2);
                // Waits 250 ms, longer than the 100 ms most commands use.
                delay_ms(250);
                m_rs232.readByte(ref array);

                // The reply's data begins at array[7], two bytes past the usual five-byte header.
                // data must hold at least length bytes; a shorter array throws inside the loop,
                // the exception is swallowed, and the bytes already copied stay in place.
                for (int i = 0; i < length; i++)
                {
                    data[i] = array[i + 7];

                }
            }
            catch (Exception)
            {
            }
        }

        public void WriteEEPROM(byte address, byte[] data, byte length)
        {
            try
            {
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                // The payload layout is [length, address, data...], so the send length is length +
                // 2; for example, three data bytes go out as five payload bytes.
                array[0] = length;
                array[1] = address;
                for (int i = 0; i < length; i++)
                {
                    array[i + 2] = data[i];
                }
                m_rs232.readText();
                // Nothing is read back here; any reply stays in the input buffer until the next
                // command's readText drains it.
                send_data(0x11, array, (byte)(length + 2));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enable Debug Mode
        /// </summary>
        public void Enable_Debug()
        {
            try
            {
                // These five bytes are the header send_data would build for command 0x45 with one
                // payload byte 0x01: start 0xAA, command, length 1, checksum high byte 0x00 and
                // low byte 0x01. The payload byte follows as a separate write.
                byte[] data = new byte[5];
                data[0] = 0xAA;
                data[1] = 0x45;
                data[2] = 0x01;
                data[3] = 0x00;
                data[4] = 0x01;
                m_rs232.sendChars(data, 5);
                data[0] = 0x01;
                m_rs232.sendChars(data, 1);
                // After the pause, readText discards whatever the sensor answered.
                System.Threading.Thread.Sleep(100);
                m_rs232.readText();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disable Debug mode
        /// </summary>
        public void Disable_Debug()
        {
            try
            {
                // Same frame as Enable_Debug but with payload 0x00, so both checksum bytes are 0.
                byte[] data = new byte[5];
                data[0] = 0xAA;
                data[1] = 0x45;
                data[2] = 0x01;
                data[3] = 0x00;
                data[4] = 0x00;
                m_rs232.sendChars(data, 5);
                data[0] = 0x00;
                m_rs232.sendChars(data, 1);
                System.Threading.Thread.Sleep(100);
                m_rs232.readText();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Disable EXT I2C EEPROM
        /// </summary>
        public void Disable_EXT_EEPROM()
        {
            try
            {
                // Hand-built frame for command 0x12 with payload 0x00, as send_data would produce
                // it. WritePcbInfo, the Write...InDevice methods, ReadEquipmentNumber and
                // ReadAllData all send this before touching the EEPROM.
                byte[] data = new byte[5];
                data[0] = 0xAA;
                data[1] = 0x12;
                data[2] = 0x01;
                data[3] = 0x00;
                data[4] = 0x00;
                m_rs232.sendChars(data, 5);
                data[0] = 0x00;
                m_rs232.sendChars(data, 1);
                System.Threading.Thread.Sleep(100);
                m_rs232.readText();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enable EXT I2C EEPROM
        /// </summary>
        public void Enable_EXT_EEPROM()
        {
            // Frame for command 0x12 with payload 0x01. Unlike Disable_EXT_EEPROM, this method has
            // no try block, so a serial exception reaches the caller.
            byte[] data = new byte[5];
            data[0] = 0xAA;
            data[1] = 0x12;
            data[2] = 0x01;
            data[3] = 0x00;
            data[4] = 0x01;
            m_rs232.sendChars(data, 5);
            data[0] = 0x01;
            m_rs232.sendChars(data, 1);
            System.Threading.Thread.Sleep(100);
            m_rs232.readText();
        }

        public void send_data(byte cmd, byte[] data, byte length)
        {
            try
            {
                byte[] array = new byte[5];
                // Sum of the payload bytes in 16 bits; with at most 255 bytes of at most 255 each,
                // the sum stays at or below 65025 and fits.
                UInt16 checksum = 0;
                for (int i = 0; i < length; i++)
                {
                    checksum += data[i];
                }
                array[0] = 0xAA;
                array[1] = cmd;
                array[2] = length;
                // Splits the checksum into a high and a low byte: payload 0x01, 0x10 sums to 0x11,
                // giving array[3] = 0x00 and array[4] = 0x11, while a sum of 300 gives 0x01 and
                // 0x2C.
                array[3] = (byte)(checksum / GARRALIA_SERIAL_DATA_SIZE);
                array[4] = (byte)(checksum % GARRALIA_SERIAL_DATA_SIZE);
                // Header and payload go out as two separate writes, and only the first length
                // bytes of data are sent, whatever the array's size.
                m_rs232.sendChars(array, 5);
                m_rs232.sendChars(data, length);
            }
            catch (Exception)
            {
            }
        }

        public bool IdentifySensor(ref string _pcbSerialId)
        {
            // The binary unique-ID request is tried first; the text command "1" is used only when
            // that request fails.
            bool retval = readUniqueID(ref _pcbSerialId);
            try
            {
                m_oldDevice = false;
                if (retval == false)
                {
                    m_rs232.sendText("1");
                    FSM.DotNetSSH.java.lang.Thread.Sleep(500);
                    String s = this.m_rs232.readText();

                    // Text containing "SUCCESS" marks an old device and "BOOTLOADER" a sensor
                    // without an application; both count as identified, but in neither case is
                    // _pcbSerialId filled in.
                    if (s.Contains("SUCCESS"))
                    {
                        m_oldDevice = true;
                        retval = true;
                    }
                    else if (s.Contains("BOOTLOADER"))
                    {
                        retval = true;
                        IsNoApp = true;
                    }
                    else
                    {
                        retval = false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return retval;
        }

        /// <summary>
        /// Set amplification for the sensor
        /// </summary>
        /// <param name="amp"> amplification value</param>
        public void SetAmplification(int amp)
        {
            try
            {
                byte[] buf = new byte[GARRALIA_SERIAL_DATA_SIZE];
                // Only the low 8 bits of amp are sent, so 300 becomes 44.
                buf[0] = (byte)amp;
                this.m_rs232.readText();
                send_data(0xB7, buf, 1);
                this.delay_ms(100);
                // The reply is read to take it off the line and is not examined.
                m_rs232.readByte(ref buf);
            }
            catch (Exception)
            {

            }
           
        }

        /// <summary>
        /// Set PCB information in the sensor
        /// </summary>
        /// <param name="PCBNbr"></param>
        /// <param name="batchNbr"></param>
        /// <param name="batchYear"></param>
        /// <param name="batchMonth"></param>
        public void WritePcbInfo(int PCBNbr, int batchNbr, int batchYear, int batchMonth, bool oldFirmware)
        {
            try
            {
                byte[] data = new byte[4];
                Disable_EXT_EEPROM();
                System.Threading.Thread.Sleep(100);
                // GetBytes returns the four bytes of PCBNbr, least significant first on a
                // little-endian host, and replaces the four-byte array created above.
                data = BitConverter.GetBytes(PCBNbr);
                if (oldFirmware)
                {
                    // Old layout: PCB number at 0x05..0x08 and batch bytes at 0x0D..0x0F; the new
                    // layout uses 0x10 and 0x50 instead. ReadAllData reads back from the same
                    // addresses.
                    WriteEEPROM(0X5, data, 4);
                    System.Threading.Thread.Sleep(100);

                    // The PCB byte array is reused: only its first three bytes are overwritten and
                    // sent, each value cut to its low 8 bits.
                    data[0] = (byte)batchNbr;
                    data[1] = (byte)batchYear;
                    data[2] = (byte)batchMonth;
                    WriteEEPROM(0X0D, data, 3);
                }
                else
                {
                    WriteEEPROM(0X10, data, 4);
                    System.Threading.Thread.Sleep(100);

                    data[0] = (byte)batchNbr;
                    data[1] = (byte)batchYear;
                    data[2] = (byte)batchMonth;
                    WriteEEPROM(0X50, data, 3);
                }
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Write the equipment number in the sensor
        /// </summary>
        /// <param name="eqNbr"></param>
        public void WriteEquipmentNrInDevice(Int64 eqNbr, bool oldFirmware)
        {
            try
            {
                byte[] data = new byte[1];
                Disable_EXT_EEPROM();
                System.Threading.Thread.Sleep(100);
                // Eight bytes, least significant first on a little-endian host; old firmware
                // stores only the first four, that is the low 32 bits, from address 0x01.
                data = BitConverter.GetBytes(eqNbr);

                if (oldFirmware)
                {
                    WriteEEPROM(0X1, data, 4);
                }
                else
                {
                    WriteEEPROM(0X1, data, 8);
                }
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
            }
        }

        public void WriteDeviceTypeInDevice(byte deviceType, bool oldFirmware)
        {
            byte[] data = new byte[1];
            Disable_EXT_EEPROM();
            System.Threading.Thread.Sleep(100);
            // The byte is widened to two bytes and only the first one, the low byte on a
            // little-endian host, is written, so the stored value equals deviceType.
            data = BitConverter.GetBytes((Int16)deviceType);
            if (oldFirmware)
            {
                WriteEEPROM(0X10, data, 0X1);
            }
            else
            {
                WriteEEPROM(0X30, data, 0X1);
            }
            System.Threading.Thread.Sleep(100);

            // Two device types also get a list of sensor IDs written at address 0x80 through
            // WriteSensorData; other types leave that area as it is.
            if (deviceType == Convert.ToByte(DeviceType.GARRALIA2xxPH))
            {
                System.Collections.Generic.List<byte> data1 = new System.Collections.Generic.List<byte>();
                data1.Add(0x3F);
                data1.Add(0x29);
                data1.Add(0x28);
                data1.Add(0x27);
                data1.Add(0x3A);
                data1.Add(0x3B);
                data1.Add(0x3C);
                data1.Add(0x3D);
                data1.Add(0x3E);
                data1.Add(0x2A);
                data1.Add(0x42);
                data1.Add(0x50);
                WriteSensorData(data1);

            }
            else if (deviceType == Convert.ToByte(DeviceType.GARRALIA2xxSinoMus))
            {
                System.Collections.Generic.List<byte> data1 = new System.Collections.Generic.List<byte>();
                data1.Add(0x3F);
                WriteSensorData(data1);
            }
            System.Threading.Thread.Sleep(100);
        }

        private void WriteSensorData(System.Collections.Generic.List<byte> _sensorID)
        {
            int nbrSensor = _sensorID.Count;
            // One count byte plus one byte per ID: the twelve-ID list becomes 13 bytes, 12
            // followed by the IDs, and the one-ID list becomes [1, 0x3F]. Convert.ToByte throws
            // for counts above 255 instead of wrapping.
            int bytesToWrite = (1 + nbrSensor);

            byte[] arrayData = new byte[bytesToWrite];
            arrayData[0] = Convert.ToByte(nbrSensor);
            for (int i = 0; i < nbrSensor; i++)
            {
                arrayData[i + 1] = _sensorID[i];
            }
            WriteEEPROM(0x80, arrayData, Convert.ToByte(bytesToWrite));
        }

        /// <summary>
        /// Write calibration date in EEPROM
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        public void WriteCalibrationDateInDevice(int year, int month, int day, bool oldFirmware)
        {
            try
            {
                byte[] data = new byte[3];
                Disable_EXT_EEPROM();
                System.Threading.Thread.Sleep(100);
                // Each part is cut to its low byte, so only values from 0 to 255 read back
                // unchanged.
                data[0] = (byte)year;
                data[1] = (byte)month;
                data[2] = (byte)day;

                if (oldFirmware)
                {
                    // Old layout stores the date at 0x0A..0x0C and the new one at 0x40..0x42; the
                    // ten-argument ReadAllData reads it back from the same places.
                    WriteEEPROM(0X0A, data, 3);
                }
                else
                {
                    WriteEEPROM(0X40, data, 3);
                }
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Writes in a fixed order: equipment number, PCB and batch, device type, then calibration
        /// date. Each step disables the external EEPROM and sleeps on its own. The parameters are in
        /// the order of ReadAllData.
        /// </summary>
        public void WriteAllData(long eqNo, int pcbNo, int batchNo, int batchYear, int batchMonth, byte deviceType, int calibYear, int calibMonth, int calibDay, bool oldFirmware)
        {
            try
            {
                // WriteDeviceTypeInDevice has no try block of its own, so an exception there ends
                // up in the catch below and the calibration date is not written.
                this.WriteEquipmentNrInDevice(eqNo, oldFirmware);
                this.WritePcbInfo(pcbNo, batchNo, batchYear, batchMonth, oldFirmware);
                this.WriteDeviceTypeInDevice(deviceType, oldFirmware);
                this.WriteCalibrationDateInDevice(calibYear, calibMonth, calibDay, oldFirmware);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The equipment number alone, from the address ReadAllData uses.
        /// </summary>
        public long ReadEquipmentNumber(bool oldFirmware)
        {
            // The array is eight bytes either way; when only four are read, the upper four stay 0
            // and the result is the four stored bytes read least significant first.
            byte[] array = new byte[8];
            Disable_EXT_EEPROM();
            readEEPROM(1, ref array, (byte)(oldFirmware ? 4 : 8));
            return BitConverter.ToInt64(array, 0);
        }

        public byte ReadDeviceType(bool oldFirmware)
        {
            byte[] array = new byte[1];
            // Reads the device-type byte at 0x10 or 0x30 without disabling the external EEPROM
            // first, unlike ReadEquipmentNumber.
            readEEPROM((byte)(oldFirmware ? 0X10 : 0X30), ref array, 1);
            return array[0];
        }

        /// <summary>
        /// Reads back everything WriteAllData stores except the calibration date, using the layout
        /// chosen by oldFirmware: equipment number, PCB number, device type, then batch number,
        /// year and month. One 8-byte array is reused for every read, so a read that copies nothing
        /// leaves the earlier bytes in it.
        /// </summary>
        public void ReadAllData(ref long eqNbr, ref int pcbNbr, ref int batchNbr, ref int batchYear, ref int batchMonth, ref byte deviceType, bool oldFirmware)
        {
            try
            {
                byte[] array = new byte[8];
                Disable_EXT_EEPROM();
                System.Threading.Thread.Sleep(100);

                if (oldFirmware)
                {
                    readEEPROM(1, ref array, 4);
                    eqNbr = BitConverter.ToInt64(array, 0);
                    array[4] = 0;
                    array[5] = 0;
                    array[6] = 0;
                    array[7] = 0;
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X5, ref array, 4);
                    pcbNbr = BitConverter.ToInt32(array, 0);
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X10, ref array, 1);
                    deviceType = array[0];
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X0D, ref array, 3);
                    batchNbr = array[0];
                    batchYear = array[1];
                    batchMonth = array[2];
                }
                else
                {
                    readEEPROM(1, ref array, 8);
                    eqNbr = BitConverter.ToInt64(array, 0);
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X10, ref array, 4);
                    pcbNbr = BitConverter.ToInt32(array, 0);
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X30, ref array, 1);
                    deviceType = array[0];
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X50, ref array, 3);
                    batchNbr = array[0];
                    batchYear = array[1];
                    batchMonth = array[2];
                }
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as the seven-argument overload plus the calibration date, read from 0x0A (old) or
        /// 0x40 (new) between the device type and the batch bytes.
        /// </summary>
        public void ReadAllData(ref long eqNbr, ref int pcbNbr, ref int batchNbr, ref int batchYear, ref int batchMonth, ref byte deviceType, ref int calibYear, ref int calibMonth, ref int calibDay, bool oldFirmware)
        {
            try
            {
                byte[] array = new byte[8];
                Disable_EXT_EEPROM();
                System.Threading.Thread.Sleep(100);

                if (oldFirmware)
                {
                    readEEPROM(1, ref array, 4);
                    eqNbr = BitConverter.ToInt64(array, 0);
                    array[4] = 0;
                    array[5] = 0;
                    array[6] = 0;
                    array[7] = 0;
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X5, ref array, 4);
                    pcbNbr = BitConverter.ToInt32(array, 0);
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X10, ref array, 1);
                    deviceType = array[0];
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X0A, ref array, 3);
                    calibYear = array[0];
                    calibMonth = array[1];
                    calibDay = array[2];
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X0D, ref array, 3);
                    batchNbr = array[0];
                    batchYear = array[1];
                    batchMonth = array[2];
                }
                else
                {
                    readEEPROM(1, ref array, 8);
                    eqNbr = BitConverter.ToInt64(array, 0);
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X10, ref array, 4);
                    pcbNbr = BitConverter.ToInt32(array, 0);
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X30, ref array, 1);
                    deviceType = array[0];
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X40, ref array, 3);
                    calibYear = array[0];
                    calibMonth = array[1];
                    calibDay = array[2];
                    System.Threading.Thread.Sleep(100);
                    readEEPROM(0X50, ref array, 3);
                    batchNbr = array[0];
                    batchYear = array[1];
                    batchMonth = array[2];
                }
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The flash as GARRALIAChecker.UpdateChecker starts it (its progress object is not used here).
        /// </summary>
        public bool Update(string filename, bool oldFirmware, GARRALIAChecker.UpdateChecker progress, UpdateChecker updateChecker)
        {
            // With a start value of 0, LoadFile's per-block progress step never runs, and the only
            // report is the final one, sent with value 0.
            return Update(filename, oldFirmware, 0, updateChecker);
        }

        /// <summary>
        /// Sends "boot". Old firmware first receives bootupdate.bin and then bootloader.bin from
        /// the Resources folder. Only after an "ACK" arrives within about 1 second is the given
        /// firmware file streamed. The method returns false when no "ACK" came, a block was not
        /// acknowledged or an exception is thrown, including a missing file.
        /// </summary>
        public bool Update(string filename, bool oldFirmware, int valueProgressbar = 0, UpdateChecker updateChecker = null)
        {
            string line = "";
            try
            {
                if (updateChecker != null)
                {
                    // A null argument keeps whatever checker an earlier call stored.
                    this.checkerUpdate = updateChecker;
                }
                this.m_rs232.sendText("boot");                
                FileStream fs;

                if (oldFirmware)
                {
                    // Resolved against the application's base directory, not the current working
                    // directory.
                    string direct = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Resources\\GARRALIAChecker\\");
                    using (fs = File.OpenRead(direct + "bootupdate.bin"))
                        this.LoadFile(fs, valueProgressbar, false);
                    using (fs = File.OpenRead(direct + "bootloader.bin"))
                        this.LoadFile(fs, valueProgressbar, false);
                }

                // Polls ten times, 100 ms apart, appending each read so that an "ACK" split across
                // two reads is still found.
                int timeout = 1000;
                do
                {
                    delay_ms(100);
                    line += this.m_rs232.readText();
                    timeout -= 100;
                }
                while (!line.Contains("ACK") && timeout > 0);

                if (line.Contains("ACK"))
                {
                    using (fs = File.OpenRead(filename))
                    {
                        if (!LoadFile(fs, valueProgressbar, true))
                        {
                            return false;
                        }
                    }
                }
            }
            catch(Exception)
            {
                return false;
            }
            if (line != null && line.Contains("ACK"))
            {
                UpdateProgressBar("Update in progress... Please wait!", valueProgressbar);
            }
            // A LoadFile failure has already returned false above, so reaching this line with
            // "ACK" means the firmware file was sent in full.
            return line.Contains("ACK");
        }
        /// <summary>
        /// Method used to update the message label for the Progress bar and the status of the progressbar.
        /// </summary>
        /// <param name="msg"></param>
        private void UpdateProgressBar(string msg, int valueProgress)
        {
            try
            {
                if (this.checkerUpdate != null)
                {
                    this.checkerUpdate.ChangeProgressBar(msg, valueProgress);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Sends one stream in a block format: for each block of up to 512 bytes, a two-byte length
        /// (low byte first), a wait for "ACK", the data, then a second wait for "ACK", with a zero
        /// length after the last block. Example: a 1300-byte file goes out as lengths 00 02, 00 02
        /// and 14 01, then 00 00. A missing "ACK" or an exception returns false without sending the
        /// zero length.
        /// </summary>
        private bool LoadFile(FileStream fs, int valueProgressbar = 0, bool loadFirmware = false)
        {
            try
            {
                string line = string.Empty;
                int timeout = 5000;

                line = string.Empty;
                // Pauses and drains pending input so that an earlier "ACK" is not taken as the
                // answer to the first length.
                System.Threading.Thread.Sleep(250);
                m_rs232.readText();

                byte[] data = new byte[512];
                byte[] line_end = new byte[3];
                byte[] length = new byte[2];
                line_end[0] = 0;
                line_end[1] = 0;
                line_end[2] = 0;
                int cntLine = 0;
                for (long i = 0; i < fs.Length; i += 512)
                {
                    int len = fs.Read(data, 0, 512);
                    length[0] = (byte)(len & 0x00FF);
                    length[1] = (byte)(len >> 8);
                    this.m_rs232.sendChars(length, 2);
                    line = "";
                    // Allows up to 500 ms for the length to be acknowledged, polling every 5 ms;
                    // the data block gets 1000 ms below.
                    timeout = 500;
                    do
                    {
                        delay_ms(5);
                        line += this.m_rs232.readText();
                        timeout -= 5;
                    }
                    while (!line.Contains("ACK") && timeout > 0);
                    if (!line.Contains("ACK"))
                    {
                        return false;
                    }
                    line_end[0] = 0;
                    line_end[1] = 0;
                    line_end[2] = 0;

                    this.m_rs232.sendChars(data, len);
                    line = "";
                    timeout = 1000;
                    do
                    {
                        delay_ms(5);
                        line += this.m_rs232.readText();
                        timeout -= 5;
                    }
                    while (!line.Contains("ACK") && timeout > 0);
                    if (!line.Contains("ACK"))
                    {
                        return false;
                    }
                    line_end[0] = 0;
                    line_end[1] = 0;
                    line_end[2] = 0;
                    // A start value of 0 turns progress reporting off entirely.
                    if (valueProgressbar != 0)
                    {
                        cntLine++;
                        // Only every third acknowledged block reports. Starting from 30, blocks 3,
                        // 6 and 9 report 30, 31 and 32, and the value 50 is reached at block 63.
                        if (cntLine >= 3)
                        {
                            cntLine = 0;
                            if (loadFirmware && valueProgressbar <= 98)
                            {
                                // The stored value and the bar get v, and the counter moves up by
                                // 1, stopping once it passes 98.
                                this.modifyValueProgressbar(valueProgressbar);
                                UpdateProgressBar("Update in progress... Please wait!", valueProgressbar++);
                            }
                        }
                    }
                }
                length[0] = 0;
                length[1] = 0;
                this.m_rs232.sendChars(length, 2);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void modifyValueProgressbar(int valueProgressbar)
        {
            try
            {
                if (this.checkerUpdate != null)
                {
                    // Writes straight into UpdateChecker's public field, so that object holds the
                    // latest value the flash reached.
                    this.checkerUpdate.valueProgressbar = valueProgressbar;
                }
            }
            catch (Exception)
            {               
            }
        }

        public PortState p_PortState
        {
            get
            {
                return m_PortState;
            }
        }

        public LockState p_LockState
        {
            get
            {
                return m_LockState;
            }
            set
            {
                this.m_LockState = value;
            }
        }
        /// <summary>
        /// port name with format : "COM port"
        /// i.e : COM4
        /// </summary>
        public string portName
        {
            // Returns only what a caller stored; it is separate from the name m_rs232 actually
            // uses.
            get
            {
                return this._portName;
            }
            set
            {
                this._portName = value;
            }
        }

        public string SerialPortName
        {
            get
            {
                return m_rs232.PortName;
            }
        }

        public bool IsConnected(string portSelected)
        {

            // Both must hold: the port is open and its name equals portSelected exactly, including
            // case.
            return this.IsOpen() && this.m_rs232.PortName == portSelected;
        }

        public bool IsOpen()
        {
            return this.m_rs232.IsOpen();
        }

        public void ModifyPortState(int openClose)
        {
            // 0 means Closed and any other value means Opened, so 2 also counts as Opened; the
            // port itself is not touched.
            if (openClose == 0)
            {
                m_PortState = PortState.Closed;
            }
            else
            {
                m_PortState = PortState.Opened;
            }
        }

        public void LoadCompensation()
        {
            try
            {
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                array[0] = 0;
                m_rs232.readText();
                // Command 0xBD with one zero payload byte; the reply is read only to take it off
                // the line.
                send_data(0xBD, array, 1);
                delay_ms(100);
                m_rs232.readByte(ref array);
            }
            catch (Exception)
            {

            }
        }

        public void WriteCompensation()
        {
            try
            {
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                array[0] = 0;
                m_rs232.readText();
                // Same pattern as LoadCompensation, but with command 0xBC.
                send_data(0xBC, array, 1);
                delay_ms(100);
                m_rs232.readByte(ref array);
            }
            catch (Exception)
            {
            }
        }
        public void StartMeasure()
        {
            try
            {
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                array[0] = 0;
                m_rs232.readText();
                // Command 0xB4 with one zero byte; StopMeasure sends 0xB5 in the same way.
                send_data(0xB4, array, 1);
                delay_ms(100);
                m_rs232.readByte(ref array);
            }
            catch (Exception)
            {

            }
        }
        public void StopMeasure()
        {
            try
            {
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                array[0] = 0;
                m_rs232.readText();
                send_data(0xB5, array, 1);
                delay_ms(100);
                m_rs232.readByte(ref array);
            }
            catch (Exception)
            {
            }
        }
        public float GetCompensation(int gain)
        {
            float temp = 0;
            try
            {
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                // The gain is sent divided by 6 with integer division: 12 becomes 2, and any gain
                // from 0 to 5 becomes 0.
                array[0] = (byte)(gain / 6);
                m_rs232.readText();
                send_data(0xBB, array, 1);
                delay_ms(100);
                m_rs232.readByte(ref array);
                // The float is read from offset 6, one byte later than where GetRMS reads its
                // value; after an exception, temp stays 0.
                temp = BitConverter.ToSingle(array, 6);
            }
            catch (Exception)
            {
            }
            return temp;
        }
             
        public float GetRMS()
        {
            byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
            // Sends payload 2 with command 0xB2. There is no try block here, so serial errors
            // reach the caller.
            array[0] = 2;
            m_rs232.readText();
            send_data(0xB2, array, 1);
            delay_ms(100);
            m_rs232.readByte(ref array);

            return BitConverter.ToSingle(array, 5);
        }
        public void SetCompensation(int gain, float comp)
        {
            try
            {
                byte[] array1 = new byte[GARRALIA_SERIAL_DATA_SIZE];
                byte[] array = new byte[4];
                // The payload is five bytes: the divided gain, then the four bytes of comp in host
                // byte order.
                array1[0] = (byte)(gain / 6);
                array = BitConverter.GetBytes(comp);
                array1[1] = array[0];
                array1[2] = array[1];
                array1[3] = array[2];
                array1[4] = array[3];
                m_rs232.readText();
                send_data(0xBA, array1, 5);
                delay_ms(100);
                m_rs232.readByte(ref array1);
            }
            catch (Exception)
            {
            }
        }
        public int GetPeriod()
        {
            int res = 0;
            try
            {
                byte[] array = new byte[GARRALIA_SERIAL_DATA_SIZE];
                m_rs232.readText();
                // Sends one zero byte from the fresh buffer as the payload.
                send_data(0xB8, array, 1);
                delay_ms(100);
                m_rs232.readByte(ref array);
                // Reverses the four payload bytes so that a most-significant-first value converts
                // correctly on a little-endian host: 00 00 03 E8 gives 1000.
                Array.Reverse(array, 5, 4);
                res = BitConverter.ToInt32(array, 5);
            }
            catch (Exception)
            {
            }
            return res;
        }
        public void setPeriod(int period)
        {
            try
            {
                byte[] array1 = new byte[GARRALIA_SERIAL_DATA_SIZE];
                byte[] array = new byte[4];
                array = BitConverter.GetBytes(period);
                // Reverses to most significant first, matching GetPeriod: 1000 goes out as 00 00
                // 03 E8 on a little-endian host.
                Array.Reverse(array);
                m_rs232.readText();
                send_data(0xB9, array, 4);
                delay_ms(100);
                // The reply goes into the separate 256-byte buffer, because array holds only four
                // bytes.
                m_rs232.readByte(ref array1);
            }
            catch (Exception)
            {
            }
        }

        public enum LockState
        {
            Locked = 0,
            Unlocked = 1,
            Unknown = 2,
        }

        public enum PortState
        {
            Closed = 0,
            Opened = 1,
        }

        public enum TransferState
        {
            InProgress = 0,
            Completed = 1,
        }
    }
}
