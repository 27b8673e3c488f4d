/*
 * Wraps one SerialPort behind methods that report failure as integer codes: 0 for success, 1 when
 * the port is closed or could not be opened, 2 when a write or close throws. The constructor sets
 * 9600 baud, 8 data bits, no parity, one stop bit, no handshake and 1000 ms read and write
 * timeouts; openPort keeps these and changes only the name and rate. Sends and reads check IsOpen
 * first, so calling them before openPort returns a code or empty data.
 */
using System;
using System.Linq;
using System.IO.Ports;
using GARRALIA.SharedClasses.Helpers;

namespace MelviVik.GARRALIAChecker
{
    public class RS232
    {
        SerialPort _serial;
        /// <summary>
        /// Set by openPort when opening fails with UnauthorizedAccessException, just before that
        /// exception is rethrown.
        /// </summary>
        public bool unauthorizedAccess;
        public string PortName { get { return _serial.PortName; } set { _serial.PortName = value; } }

        public static string[] ListComPort { get { return SharedMethods.GetPortsName_Sort().ToArray(); } }
        public RS232()
        {
            _serial = new SerialPort();
            _serial.PortName = "COM1";
            _serial.StopBits = StopBits.One;
            _serial.BaudRate = 9600;
            _serial.Parity = Parity.None;
            _serial.DataBits = 8;
            _serial.Handshake = Handshake.None;
            _serial.ReadBufferSize = 8010;
            _serial.ReadTimeout = 1000;
            _serial.WriteTimeout = 1000;
        }

        /// <returns>0 success, 1 port could not be opened</returns>
        public int openPort(String portName, int baudRate)
        {
            int error = 0;

            try
            {
                // SerialPort refuses a PortName change while open, so an open port is closed
                // before it is renamed and reopened.
                _serial.Close();
                _serial.PortName = portName;
                _serial.BaudRate = baudRate;
                _serial.Open();
            }
            catch (UnauthorizedAccessException)
            {
                unauthorizedAccess = true;
                // The exception is rethrown with the port name, so callers must catch it rather
                // than expect the code 1.
                throw new UnauthorizedAccessException("Serial Port " + portName + " is busy !!!");
            }
            catch (Exception)
            {
                // Any other failure, such as an unknown port name or an invalid baud rate, becomes
                // code 1.
                error = 1;
            }

            return error;
        }

        public int closePort(bool forceClose = false)
        {
            int error = 0;

            // Returns 1 when the port is already closed and 2 when Close throws.
            if (!_serial.IsOpen)
            {
                error = 1;
            }
            else
            {
                try
                {
                    _serial.Close();
                }
                catch (Exception)
                {
                    error = 2;
                }
            }

            return error;
        }

        public int sendText(String text)
        {
            int error = 0;

            if (_serial.IsOpen)
            {
                // Unlike sendChars, a write that times out after 1000 ms throws to the caller
                // here.
                _serial.Write(text);
            }
            else
            {
                error = 1;
            }
            return error;
        }

        public int sendChars(byte[] b, int count)
        {
            int error = 0;
            try
            {
                if (_serial.IsOpen)
                {
                    // Count must not exceed the length of b, or Write throws and the method
                    // returns 2.
                    _serial.Write(b, 0, count);
                }
                else
                {
                    error = 1;
                }
            }
            catch (Exception)
            {
                error = 2;
            }
            return error;
        }

        public String readText()
        {
            String text = String.Empty;

            try
            {
                // Nothing waiting also gives empty text at once: Mono's ReadExisting would wait
                // for the read timeout first.
                if (_serial.IsOpen && _serial.BytesToRead > 0)
                {
                    text = _serial.ReadExisting();
                }
            }
            catch (Exception)
            {
            }

            return text;
        }

        /// <returns>the count of bytes read, 0 when the port is closed</returns>
        public int readData(ref byte[] data)
        {
            int count = 0;
            if (_serial.IsOpen)
            {
                // Asks for up to 3 bytes and blocks for at most 1000 ms. Data needs room for 3
                // bytes, and a timeout exception reaches the caller.
                count = _serial.Read(data, 0, 3);
            }
            return count;
        }

        /// <returns>the count of bytes read, 0 when the port is closed or the read failed</returns>
        public int readByte(ref byte[] data)
        {
            int count = 0;
            try
            {
                if (_serial.IsOpen)
                {
                    // Data must hold 256 bytes. A timeout or a short buffer is written to the
                    // console, and the method returns 0.
                    count = _serial.Read(data, 0, 256);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error : " + e.Message);
            }
            return count;
        }

        public void Close()
        {
            _serial.Close();
        }

        public Boolean IsOpen()
        {
            return _serial.IsOpen;
        }
    }


}
