/*
 * Moves configuration, calibration and sensor data between the host and a networked instrument
 * over TCP, using one short-lived connection per public call. Each public read or write opens a
 * socket to the stored address, runs one or more request/reply exchanges through the private
 * helpers, closes the socket, and converts between raw EEPROM byte blocks and typed info objects.
 * ReadParameters and WriteParameters carry the shared two-step EEPROM protocol: a request the
 * device must acknowledge, then a data message naming address and length, then a reply. Message
 * bytes are built and checked by the DigitalMessages instance. All helpers share the client socket
 * field and the receive buffer, so OpenConnection must run before any helper and CloseConnection
 * after it. Read and write requests can also be queued and replayed in order by
 * ReadParameterQueue.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using MelviVik.TALLALIN.Synchronisation.Base;
using MelviVik.TALLALIN.Synchronisation.Messages;
using System.Runtime.InteropServices;
using GARRALIA.SharedClasses;

namespace MelviVik.TALLALIN.Synchronisation
{
    public class DigitalMessageTransfer
    {
        /// <summary>
        /// Socket used by every private exchange helper. Each OpenConnection replaces it and
        /// CloseConnection closes it, so after the first call it stays non-null but closed between
        /// public calls.
        /// </summary>
        private Socket                   client;
        private const int                REMOTEPORT = 3491;
        /// <summary>
        /// Receive timeout in milliseconds, set on client before each exchange. A reply slower than
        /// this makes Receive throw SocketException, which the helpers rethrow as an Exception with
        /// a step-specific message.
        /// </summary>
        private const int                TIMEOUT = 1000;
        /// <summary>
        /// Shared receive buffer for every reply. Each reply is taken from a single Receive call of
        /// at most 1024 bytes, and the next exchange overwrites it.
        /// </summary>
        private byte[]                   data = new byte[1024];
        private string                   m_ipAddress = "192.168.200.1";
        /// <summary>
        /// Builds each outgoing message into a caller buffer and parses each reply. Its Handle
        /// methods return 0 for an accepted reply, and any other value makes the caller throw.
        /// </summary>
        private DigitalMessages          m_tm;
        /// <summary>
        /// Queued ParameterInfo entries added by the two Add methods and replayed by
        /// ReadParameterQueue in insertion order.
        /// </summary>
        private ArrayList                m_paramlist;
        /// <summary>
        /// The standard-band part 1 block holds the signature at offset 0, fourteen floats at
        /// 1..56, two 16-bit pot values at 57..60 and two 32-bit second counts at 61..68. Offsets
        /// 69..71 are written as zero.
        /// </summary>
        private const int ADDR_CALIBRATION_START        = 48;   // where calibration info starts on the TALLALIN
        private const int ADDR_CALIBRATION_SIZE         = 72;   // how many bytes we want to read
        /// <summary>
        /// The statistics block holds the signature at offset 0, then three 24-bit little-endian
        /// counters at offsets 1..3, 4..6 and 7..9. The rest of the 16 bytes is written as zero.
        /// </summary>
        private const int ADDR_STATISTICS_START         = 32;   // where the statistics info starts on the TALLALIN
        private const int ADDR_STATISTICS_SIZE          = 16;   // how many bytes we want to read
        /// <summary>
        /// The part 2 block holds the signature at offset 0 and one float at offsets 1..4. The
        /// remaining bytes are written as zero.
        /// </summary>
        private const int ADDR_CALIBRATION_PART2_START  = 287;  // where calibration info starts on the new listener
        private const int ADDR_CALIBRATION_PART2_SIZE   = 16;   // how many bytes we want to read
        /// <summary>
        /// The amplifier block holds the signature and the same fourteen floats at 1..56. Writes
        /// add the two pot values at 57..60, but reads do not decode them.
        /// </summary>
        private const int ADDR_CALIBRATION_BASEBAND_START = 303;  // where calibration info starts on the new calibration set
        private const int ADDR_CALIBRATION_BASEBAND_SIZE = 112; // how many bytes we want to read
        private const int ADDR_POT1_BYTE1 = 57;
        private const int ADDR_POT1_BYTE2 = 58;
        private const int ADDR_POT2_BYTE1 = 59;
        private const int ADDR_POT2_BYTE2 = 60;


        /// <summary>
        /// Stores the address only. No connection is made until a public operation runs, so
        /// IPAddress.Parse rejects a malformed string at that point rather than here.
        /// </summary>
        public DigitalMessageTransfer(string ipAddress)
        {
            m_tm            = new DigitalMessages();
            m_ipAddress     = ipAddress;
            m_paramlist     = new ArrayList();
        }

        /// <summary>
        /// Queues a read of length bytes at address. Nothing is sent until ReadParameterQueue runs,
        /// and the result is placed in that entry's p_data.
        /// </summary>
        public void AddReadParameterRequest(int address, int length)
        {
            ParameterInfo info = new ParameterInfo(address, length, true);
            m_paramlist.Add(info);
        }

        /// <summary>
        /// Queues a write. The parameters array is copied into the entry, so later changes to the
        /// caller's array do not change what is sent, and a null array throws here.
        /// </summary>
        public void AddWriteParameterRequest(int address, int length, byte[] parameters)
        {
            ParameterInfo info = new ParameterInfo(address, length, false);
            // The copy holds parameters.Length bytes, which may differ from length. The message
            // builder receives both values as they are.
            info.p_data = new byte[parameters.Length];
            int i = 0;
            foreach (byte by in parameters)
            {
                info.p_data[i++] = by;
            }

            m_paramlist.Add(info);
        }

        /// <summary>
        /// Wraps LoadKeyBitInformation in one open/close pair, because the helper needs an already
        /// open client.
        /// </summary>
        public void ReadKeyBitInformation(KeyBitInfo keyInfo)
        {
            OpenConnection(m_ipAddress);

            LoadKeyBitInformation(keyInfo);

            CloseConnection();
        }

        private void LoadKeyBitInformation(KeyBitInfo ki)
        {
            // Reads 15 bytes at address 143 and spreads them into 128 flags, eight flags per byte.
            ParameterInfo paramInfo = new ParameterInfo(143, 15, true);

            // On null, a new local KeyBitInfo is filled. The caller's variable stays null, because
            // ki is passed by value.
            if (ki == null)
                ki = new KeyBitInfo();

            // Get the data of flags from the Instrument, on the connection ReadKeyBitInformation
            // opened
            ReadParameters(ref paramInfo);

            // create array of 128 entries to hold bits
            ki.p_KeyBit = new bool[128];

            // copy the data
            for (int addrIdx = 1; addrIdx < 16; addrIdx++)
            {
                // BitArray takes the byte least significant bit first. For example, p_data[1] =
                // 0x05 sets p_KeyBit[0] and [2] and clears [1] and [3..7]. Source index 15 fills
                // p_KeyBit[112..119], [120..127] keep their default false, and index 0 of the read
                // data is not copied.
                BitArray ba = new BitArray(new byte[] { paramInfo.p_data[addrIdx] });
                ba.CopyTo(ki.p_KeyBit, (addrIdx - 1)*8);
            }
        }

        /// <summary>
        /// Each queued request runs on its own connection, in the order it was added. The first
        /// failure stops the loop, leaves the remaining entries unsent and reaches the caller. The
        /// list is never cleared.
        /// </summary>
        public void ReadParameterQueue()
        {

            // Any exception is reported and rethrown as a plain Exception carrying only the
            // message, so the original exception type and stack trace do not reach the caller.
            try
            {
                for (int idx = 0; idx < m_paramlist.Count; idx++)
                {
                    // Opens a fresh socket per entry, so each ReadParameters or WriteParameters
                    // exchange runs on its own TCP connection.
                    OpenConnection(m_ipAddress);

                    ParameterInfo info = (ParameterInfo)m_paramlist[idx];
                    // For read entries, ReadParameters replaces p_data and sets p_valid. Write
                    // entries send their p_data as stored.
                    if (info.p_readAction == true)
                    {
                        ReadParameters(ref info);
                        foreach (byte b in info.p_data)
                        {
                        }
                    }
                    else
                    {
                        foreach (byte b in info.p_data)
                        {
                        }
                        WriteParameters(ref info);
                    }

                    CloseConnection();
                    ReportProcessInfo("User request to cancel transfer.");
                }
            }
            catch (Exception ex)
            {
                ReportProcessInfo(ex.Message);
                throw new Exception(ex.Message);
            }
            finally
            {
                // The finally block closes again after the loop. When the last entry has already
                // closed the socket, Connected is false, so only Close runs a second time.
                try
                {
                    CloseConnection();
                }
                catch (Exception e)
                {
                    ReportProcessInfo(e.Message);
                    throw new Exception(e.Message);
                }
            }
        }

        /// <summary>
        /// Creates a new IPv4 TCP socket in client and drops any previous reference. The connect
        /// blocks, and no connect timeout is set here.
        /// </summary>
        private void OpenConnection(string ipAddress)
        {
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            ReportProcessInfo("Connecting..");

            try
            {
                // Connects to REMOTEPORT on a literal address string, which IPAddress.Parse does
                // not resolve as a host name.
                IPEndPoint iep = new IPEndPoint(IPAddress.Parse(ipAddress), REMOTEPORT);
                client.Connect(iep);
            }
            catch (SocketException ex)
            {
                // On a refused or unreachable endpoint, the new socket is closed before the error
                // is rethrown as Exception, so client is not left holding an open, unconnected
                // socket.
                client.Close();
                throw new Exception("Could not connect to TALLALIN:\r\n" + ex.Message);
            }

            ReportProcessInfo("Connected to TALLALIN.");
        }

        /// <summary>
        /// Returns quietly if OpenConnection has never run. Otherwise it disconnects a connected
        /// socket without allowing reuse, then closes it.
        /// </summary>
        private void CloseConnection()
        {

            try
            {
                // No connection was opened yet.
                if (client == null)
                    return;
                // After an earlier Close, Connected is false, so a repeated call skips Disconnect
                // and only calls Close again.
                if (client.Connected)
                    client.Disconnect(false);
                client.Close();
            }
            catch (SocketException e)
            {
                throw new Exception("Could close connection:\r\n" + e.Message);
            }
        }

        private void ReadIDCode(out Int64 id)
        {
            // Runs one exchange on the open client: it sends the ID request, takes one reply and
            // lets the handler extract a 64-bit id. A timeout surfaces as an Exception with a
            // fixed prefix.
            byte[] message = new byte[100];
            int length;

            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending read DS2431 read request");
                m_tm.CreateDS2431IDReadMessage(ref message, out length);
                client.Send(message, length, SocketFlags.None);

                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No DS2431 read ack message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                // A nonzero return means the reply was not accepted as an ID reply. Nothing after
                // this line runs in that case.
                if (m_tm.HandleDS2431IDReadMessage(data, readbytes, out id) != 0)
                {
                    string s = "No read DS2431 id message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                ReportProcessInfo("DS2431 ID read completed.");
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        private void ReadParameters (ref ParameterInfo pi)
        {
            // Runs a two-phase EEPROM read on the already open client: a read request the device
            // must acknowledge, then a data request naming pi.p_address and pi.p_length, then a
            // data reply. On success pi.p_data is replaced and p_valid is set; on failure pi is
            // left unchanged and an Exception is thrown.
            byte[] message = new byte[100];
            int length;

            // The timeout is set before the first Receive. The later assignments repeat the same
            // value.
            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending read parameter request");
                m_tm.CreateEepromReadMessage(ref message, out length);
                // Send uses the length from the builder, so only the used part of the 100-byte
                // buffer goes out.
                client.Send(message, length, SocketFlags.None);

                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No read eeprom ack message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                // The acknowledgement must be accepted before the data request is sent. A nonzero
                // code stops the exchange here.
                if (m_tm.HandleEepromReadAckMessage(data, readbytes) != 0)
                {
                    string s = "No read eeprom ack message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                // Reuses the same message buffer for the data request, since the acknowledgement
                // in data is no longer needed.
                m_tm.CreateEepromReadDataMessage(pi.p_address, pi.p_length, ref message, out length);
                client.Send(message, length, SocketFlags.None);

                client.ReceiveTimeout = TIMEOUT;   // reduce timeout for CE based machine shutdown issue
                client.SendTimeout = TIMEOUT;      // reduce timeout for CE based machine shutdown issue
                // This Receive is outside the inner try, so a timeout here goes to the outer catch
                // and carries only the socket's own message.
                readbytes = client.Receive(data, SocketFlags.None);
                // Zero bytes means the device closed the connection without replying.
                if (readbytes < 1)
                {
                    string s = "socket error/closed when waiting for CreateEepromReadDataMessage ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                // The reply buffer has 10 spare bytes beyond p_length, so it is 32 bytes for a
                // 22-byte request. The handler fills it from the reply in data.
                byte [] dataRead = new byte[pi.p_length + 10];
                if (m_tm.HandleEepromReadDataReplyMessage(data, readbytes, ref dataRead) != 0)
                {
                    string s = "No correct eeprom data reply message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }
                else
                {
                    // p_data becomes this reply buffer itself, so its length is p_length + 10, not
                    // p_length.
                    pi.p_data = dataRead;
                    pi.p_valid = true;
                }
                ReportProcessInfo("Parameter synchronisation completed.");
            }
            catch (SocketException e)
            {
                // Send failures and the unguarded Receive end up here. Only the message survives
                // the rethrow.
                throw new Exception(e.Message);
            }
        }

        private void WriteParameters(ref ParameterInfo pi)
        {
            // The write counterpart of ReadParameters: request, acknowledgement, then a data
            // message carrying pi.p_address, pi.p_length and pi.p_data, then a reply that must be
            // accepted. No field of pi is changed.
            byte[] message = new byte[200];
            int length;

            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending write parameter request");

                m_tm.CreateEepromWriteMessage(ref message, out length);
                // Nothing is written until this request is acknowledged.
                client.Send(message, length, SocketFlags.None);

                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No write eeprom ack message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                if (m_tm.HandleEepromWriteAckMessage(data, readbytes) != 0)
                {
                    string s = "No write eeprom ack message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                // The 200-byte buffer holds the data message. The largest payload built in this
                // class is the 112-byte amplifier block.
                m_tm.CreateEepromWriteDataMessage(pi.p_address, pi.p_length, pi.p_data, ref message, out length);
                client.Send(message, length, SocketFlags.None);

                // No timeout is set again here, so the ReceiveTimeout assigned at the start still
                // applies.
                readbytes = client.Receive(data, SocketFlags.None);
                if (readbytes < 1)
                {
                    string s = "socket error/closed when waiting for CreateEepromWriteDataMessage ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                // A nonzero code means the device did not confirm the data message, and the call
                // fails.
                if (m_tm.HandleEepromWriteDataReplyMessage(data, readbytes) != 0)
                {
                    string s = "No correct eeprom write data reply message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                ReportProcessInfo("Parameter write synchronisation completed.");
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        private void StoreBatteryInformation(BatteryInfo bi)
        {
            // Packs a BatteryInfo into an 8-byte page and writes it as page 3 in one exchange on
            // the open client. The serial is little-endian in bytes 0..3, the version is in byte
            // 4, the capacity is little-endian in bytes 5..6, and byte 7 stays 0.
            byte[] message = new byte[200];
            int length;

            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending write parameter request");
                byte[] page = new byte[8];

                // For example, serial 0x00012345 gives page bytes 45 23 01 00, and capacity 2200
                // (0x0898) gives page[5] = 0x98 and page[6] = 0x08. Only the low 32 bits of the
                // serial and the low 16 bits of the capacity are stored.
                page[0] = (byte)(bi.p_serialNr &  0x000000FF);
                page[1] = (byte)((bi.p_serialNr >> 8) & 0x000000FF);
                page[2] = (byte)((bi.p_serialNr >> 16) & 0x000000FF);
                page[3] = (byte)((bi.p_serialNr >> 24) & 0x000000FF);
                page[4] = (byte)(bi.p_version & 0x00FF);
                page[5] = (byte)(bi.p_capacity & 0xFF);
                page[6] = (byte)((bi.p_capacity >> 8) & 0xFF);

                // Sends the page as page 3, the same page LoadBatteryInformation reads back.
                m_tm.CreateDS2438WritePageMessage(ref message, out length, 3, page);
                client.Send(message, length, SocketFlags.None);

                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No write ds2438 ack message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                if (m_tm.HandleDS2438WritePageMessage(data, readbytes) != 0)
                {
                    string s = "No write handle ds2438 message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                ReportProcessInfo("Stored battery parameters.");
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        private void LoadBatteryInformation(BatteryInfo bi)
        {
            // Reads page 3 in one exchange and unpacks it in the reverse order of
            // StoreBatteryInformation.
            byte[] message = new byte[200];
            int length;

            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending load ds2438 page request");
                // This array is replaced by the page the handler returns through out.
                byte[] page = new byte[8];

                m_tm.CreateDS2438ReadPageMessage(ref message, out length, 3);
                client.Send(message, length, SocketFlags.None);

                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No write ds2438 ack message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }


                // A nonzero code aborts before any field of bi is changed.
                if (m_tm.HandleDS2438ReadPageMessage(data, readbytes, out page) != 0)
                {
                    string s = "No write handle read ds2438 message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }
                // Rebuilds the serial from the high byte down. Page bytes 45 23 01 00 give ((0x00
                // << 8 | 0x01) << 8 | 0x23) << 8 | 0x45 = 0x12345.
                bi.p_serialNr = page[3];
                bi.p_serialNr = (bi.p_serialNr << 8) | page[2];
                bi.p_serialNr = (bi.p_serialNr << 8) | page[1];
                bi.p_serialNr = (bi.p_serialNr << 8) | page[0];
                bi.p_version = page[4];
                // For the capacity, page[6] is the high byte, so 0x08 and 0x98 give 0x0898 = 2200.
                bi.p_capacity = page[6];
                bi.p_capacity = (bi.p_capacity << 8) | page[5];

                ReportProcessInfo("Loaded battery parameters.");
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        public void StoreBatteryChargeParameters(BatteryChargeParameters bi)
        {
            byte[] message = new byte[200];
            int length;
            int result;

            // Writes two fixed 8-byte pages, 4 then 5, on a connection of its own. The second page
            // is built and sent only after the first is acknowledged.
            OpenConnection(m_ipAddress);

            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending write parameter request");
                byte[] page = new byte[8];

                // first part of charge parameters
                page[0] = 0x00;
                page[1] = 0xAE;
                page[2] = 0x09;
                page[3] = 0x38;
                page[4] = 0x0F;
                page[5] = 0x78;
                page[6] = 0x05;
                page[7] = 0x48;

                // Page 4 must be acknowledged before page 5 is built into the same message buffer.
                m_tm.CreateDS2438WritePageMessage(ref message, out length, 4, page);
                client.Send(message, length, SocketFlags.None);

                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No write ds2438 ack message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                // The handler's result code is added to the error text for this first page only.
                result = m_tm.HandleDS2438WritePageMessage(data, readbytes);
                if (result != 0)
                {
                    string s = "No write handle ds2438 message " + result.ToString();
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                page[0] = 0x54;
                page[1] = 0x46;
                page[2] = 0x28;
                page[3] = 0x58;
                page[4] = 0x02;
                page[5] = 0x1C;
                page[6] = 0x0E;
                page[7] = 0x03;
                m_tm.CreateDS2438WritePageMessage(ref message, out length, 5, page);
                client.Send(message, length, SocketFlags.None);

                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No write ds2438 ack message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                if (m_tm.HandleDS2438WritePageMessage(data, readbytes) != 0)
                {
                    string s = "No write handle ds2438 message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }
                ReportProcessInfo("Stored battery parameters.");
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }

            CloseConnection();
        }

        private void ReportProcessInfo(string s)
        {
        }

        public void ReadDeviceInformation(ref GARRALIADeviceInfo devInfo)
        {
            // Reads the 22-byte device record at address 0 and the ID code, then validates and
            // decodes after the connection is closed. devInfo is replaced by a new object before
            // anything is read, so a failure leaves the caller holding that new, unfilled object.
            Int64 idValue;
            ParameterInfo paramInfo = new ParameterInfo(0, 22, true);

            devInfo = new GARRALIADeviceInfo();

            // First connect
            OpenConnection(m_ipAddress);

            // The record read and the ID read share one connection, in this order.
            ReadParameters(ref paramInfo);
            ReadIDCode(out idValue);

            CloseConnection();

            // The first byte must be 81 or 82. Anything else is rejected, after the connection has
            // already been closed.
            if ((paramInfo.p_data[0] != 81) && (paramInfo.p_data[0] != 82))		// can be 82
            {
                string s = String.Format("Invalid eeprom signature (id = {0})",paramInfo.p_data[0]);
                throw new Exception(s);
            }

            // Bytes 2..5 are big-endian, so 00 00 01 02 gives 0x102 = 258. The equipment number in
            // bytes 6..9 is decoded the same way.
            devInfo.p_PcbNr = paramInfo.p_data[2];
            devInfo.p_PcbNr = (devInfo.p_PcbNr << 8) | paramInfo.p_data[3];
            devInfo.p_PcbNr = (devInfo.p_PcbNr << 8) | paramInfo.p_data[4];
            devInfo.p_PcbNr = (devInfo.p_PcbNr << 8) | paramInfo.p_data[5];

            devInfo.p_EquipmentNr = paramInfo.p_data[6];
            devInfo.p_EquipmentNr = (devInfo.p_EquipmentNr << 8) | paramInfo.p_data[7];
            devInfo.p_EquipmentNr = (devInfo.p_EquipmentNr << 8) | paramInfo.p_data[8];
            devInfo.p_EquipmentNr = (devInfo.p_EquipmentNr << 8) | paramInfo.p_data[9];

            // Drops the low byte of the ID and keeps the next 32 bits as a decimal string. For
            // example, id 0x0000001234567801 gives 0x12345678, stored as 305419896. Record bytes
            // 10..17 are not read.
            devInfo.p_PcbSerialId = Convert.ToString((idValue >> 8) & 0xFFFFFFFF);

            // Bytes 18..21 are copied one byte each.
            devInfo.p_PcbIssue = paramInfo.p_data[18];
            devInfo.p_BatchNr = paramInfo.p_data[19];
            devInfo.p_BatchMonth = paramInfo.p_data[20];
            devInfo.p_BatchYear = paramInfo.p_data[21];
        }

        public void WriteDeviceInformation(GARRALIADeviceInfo devInfo)
        {
            // Builds the 22-byte record in the layout ReadDeviceInformation decodes and writes it
            // at address 0 on its own connection. Byte 0 is always 82 and byte 1 is always 1.
            ParameterInfo paramInfo = new ParameterInfo(0, 22, false);
            paramInfo.p_data = new byte[paramInfo.p_length];

            paramInfo.p_data[0] = 82;
            paramInfo.p_data[1] = 1;

            paramInfo.p_data[2] = (byte)((devInfo.p_PcbNr >> 24) & 0x000000FF);
            paramInfo.p_data[3] = (byte)((devInfo.p_PcbNr >> 16) & 0x000000FF);
            paramInfo.p_data[4] = (byte)((devInfo.p_PcbNr >> 8) & 0x000000FF);
            paramInfo.p_data[5] = (byte)(devInfo.p_PcbNr & 0x000000FF);

            paramInfo.p_data[6] = (byte)((devInfo.p_EquipmentNr >> 24) & 0x000000FF);
            paramInfo.p_data[7] = (byte)((devInfo.p_EquipmentNr >> 16) & 0x000000FF);
            paramInfo.p_data[8] = (byte)((devInfo.p_EquipmentNr >> 8) & 0x000000FF);
            paramInfo.p_data[9] = (byte)(devInfo.p_EquipmentNr & 0x000000FF);

            // Convert.ToUInt32 parses p_PcbSerialId as a decimal string, so a non-numeric or
            // out-of-range value throws before any connection is opened. The four big-endian bytes
            // go to both 10..13 and 14..17, so 305419896 gives 12 34 56 78 twice.
            paramInfo.p_data[10] = paramInfo.p_data[14] =	(byte)((Convert.ToUInt32(devInfo.p_PcbSerialId) >> 24) & 0xFF);
            paramInfo.p_data[11] = paramInfo.p_data[15] =	(byte)((Convert.ToUInt32(devInfo.p_PcbSerialId) >> 16) & 0xFF);
            paramInfo.p_data[12] = paramInfo.p_data[16] =	(byte)((Convert.ToUInt32(devInfo.p_PcbSerialId) >> 8) & 0xFF);
            paramInfo.p_data[13] = paramInfo.p_data[17] =	(byte)(Convert.ToUInt32(devInfo.p_PcbSerialId) & 0xFF);

            // Only the low byte of each remaining field is stored.
            paramInfo.p_data[18] = (byte)(devInfo.p_PcbIssue & 0xFF);

            paramInfo.p_data[19] = (byte)(devInfo.p_BatchNr & 0xFF);
            paramInfo.p_data[20] = (byte)(devInfo.p_BatchMonth & 0xFF);
            paramInfo.p_data[21] = (byte)(devInfo.p_BatchYear & 0xFF);

            // The connection opens only after the record is fully built, so a parse error above
            // sends nothing.
            OpenConnection(m_ipAddress);

            WriteParameters(ref paramInfo);

            CloseConnection();
        }

        public void WriteBatteryInformation(BatteryInfo batInfo)
        {
            // Wraps the page write in one open/close pair, because StoreBatteryInformation needs
            // an already open client.
            OpenConnection(m_ipAddress);

            StoreBatteryInformation(batInfo);

            CloseConnection();
        }

        public void ReadBatteryInformation(BatteryInfo batInfo)
        {
            // Wraps the page read in one open/close pair, because LoadBatteryInformation needs an
            // already open client.
            OpenConnection(m_ipAddress);

            LoadBatteryInformation(batInfo);

            CloseConnection();
        }

        public void ReadCompensationInformation(ref CompensationInfo comInfo)
        {
            // A zero p_upperFrequency selects the single amplifier block. Any other value reads
            // both standard-band blocks, part 1 then part 2, each on its own connection.
            if (comInfo.p_upperFrequency == 0)
            {
                ReadCompensationInformationAmplifiers(ref comInfo);
                return;
            }

            ReadCompensationInformationStandardBandPart1(ref comInfo);
            ReadCompensationInformationStandardBandPart2(ref comInfo);
        }

        public void ReadCompensationInformationAmplifiers(ref CompensationInfo comInfo)
        {
            // Reads the 112-byte block at ADDR_CALIBRATION_BASEBAND_START and decodes the
            // signature and fourteen floats from offsets 0..56. The rest of the block is not
            // decoded.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_CALIBRATION_BASEBAND_START, ADDR_CALIBRATION_BASEBAND_SIZE, true);
            int addrIdx = 0;

            CnvtFloat cnv;
            // Assigning fvalue first makes cnv definitely assigned for the compiler, so cnv.fvalue
            // can be read later.
            cnv.fvalue = 0f;

            OpenConnection(m_ipAddress);

            ReadParameters(ref paramInfo);

            CloseConnection();

            // Offset 0 is the block signature, copied without a check.
            comInfo.p_signature = paramInfo.p_data[addrIdx++];

            // Get info from instrument bytes
            cnv.byte0 = paramInfo.p_data[addrIdx++];
            // Bytes are copied into the overlay in memory order, so the float is read in the
            // host's byte order. On a little-endian host, bytes 00 00 80 3F give 1.0f.
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch1Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch1Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch2Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch2Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch3Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch3Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp10dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp20dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp10dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp20dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp30dB = cnv.fvalue;

            // p_mixer is set to 0 because this block carries no mixer float.
            comInfo.p_mixer = 0f;
        }

        public void ReadVirtualGroundCompensation(ref CompensationInfo comInfo)
        {
            // Reads only the two pot values: 4 bytes at address 105, each a big-endian 16-bit
            // value. Bytes 01 F4 00 64 give p_pot1 = 0x1F4 and p_pot2 = 0x64, and both are logged
            // in hex.
            ParameterInfo paramInfo = new ParameterInfo(105, 4, true);
            int addrIdx = 0;

            OpenConnection(m_ipAddress);

            ReadParameters(ref paramInfo);

            CloseConnection();

            comInfo.p_pot1 = paramInfo.p_data[addrIdx++];
            comInfo.p_pot1 = (comInfo.p_pot1 << 8) | paramInfo.p_data[addrIdx++];
            comInfo.p_pot2 = paramInfo.p_data[addrIdx++];
            comInfo.p_pot2 = (comInfo.p_pot2 << 8) | paramInfo.p_data[addrIdx++];

            SingletonLogger.Logger.Log.Instance.LogMsg(string.Format("Loaded pot1 value 0x{0:X}", comInfo.p_pot1), SingletonLogger.Logger.Log.Level.INFO);
            SingletonLogger.Logger.Log.Instance.LogMsg(string.Format("Loaded pot2 value 0x{0:X}", comInfo.p_pot2), SingletonLogger.Logger.Log.Level.INFO);
        }

        public void ReadCompensationInformationStandardBandPart1(ref CompensationInfo comInfo)
        {
            // Reads the 72-byte block at ADDR_CALIBRATION_START on its own connection. It decodes
            // the signature, fourteen floats, two pot values and two timestamps, in that byte
            // order.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_CALIBRATION_START, ADDR_CALIBRATION_SIZE, true);
            int addrIdx = 0;

            CnvtFloat cnv;
            cnv.fvalue = 0f;

            // Get the data of last_calibration and next_calibration from the Instrument
            OpenConnection(m_ipAddress);

            ReadParameters(ref paramInfo);

            CloseConnection();

            comInfo.p_signature = paramInfo.p_data[addrIdx++];

            //Get info from instrument bytes
            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch1Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch1Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch2Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch2Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch3Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage1Ch3Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp10dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp20dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage2Amp30dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp0dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp10dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp20dB = cnv.fvalue;

            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_stage3Amp30dB = cnv.fvalue;

            // The pot values sit at offsets 57..60 and are big-endian, unlike the little-endian
            // timestamps that follow.
            comInfo.p_pot1 = paramInfo.p_data[addrIdx++];
            comInfo.p_pot1 = (comInfo.p_pot1 << 8) | paramInfo.p_data[addrIdx++];
            comInfo.p_pot2 = paramInfo.p_data[addrIdx++];
            comInfo.p_pot2 = (comInfo.p_pot2 << 8) | paramInfo.p_data[addrIdx++];

            int secondsSince1970 = 0;
            // pick off the bytes now
            secondsSince1970  = paramInfo.p_data[addrIdx++];
            secondsSince1970 |= (paramInfo.p_data[addrIdx++] << 8);
            secondsSince1970 |= (paramInfo.p_data[addrIdx++] << 16);
            secondsSince1970 |= (paramInfo.p_data[addrIdx++] << 24);
            // The base DateTime has Kind Unspecified, so no time-zone conversion is applied to
            // either timestamp.
            DateTime systime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            comInfo.p_current_calibration = systime.AddSeconds(secondsSince1970);

            // pick off the bytes now
            secondsSince1970 = paramInfo.p_data[addrIdx++];
            secondsSince1970 |= (paramInfo.p_data[addrIdx++] << 8);
            secondsSince1970 |= (paramInfo.p_data[addrIdx++] << 16);
            secondsSince1970 |= (paramInfo.p_data[addrIdx++] << 24);
            comInfo.p_next_calibration = systime.AddSeconds(secondsSince1970);
        }

        public void ReadCompensationInformationStandardBandPart2(ref CompensationInfo comInfo)
        {
            // Reads the 16-byte part 2 block and decodes only the signature and the float at
            // offsets 1..4 into p_mixer. p_signature overwrites the value that part 1 stored.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_CALIBRATION_PART2_START, ADDR_CALIBRATION_PART2_SIZE, true);
            int addrIdx = 0;

            CnvtFloat cnv;
            cnv.fvalue = 0f;

            // Get the data of new bytes from the Instrument
            OpenConnection(m_ipAddress);

            ReadParameters(ref paramInfo);

            CloseConnection();

            comInfo.p_signature = paramInfo.p_data[addrIdx++];

            //Get info from instrument bytes
            cnv.byte0 = paramInfo.p_data[addrIdx++];
            cnv.byte1 = paramInfo.p_data[addrIdx++];
            cnv.byte2 = paramInfo.p_data[addrIdx++];
            cnv.byte3 = paramInfo.p_data[addrIdx++];
            comInfo.p_mixer = cnv.fvalue;
        }

        public void WriteCompensationInformation(CompensationInfo comInfo)
        {
            // Uses the same selection as ReadCompensationInformation, except that both parts run
            // on separate connections. A failure in part 2 therefore leaves part 1 already
            // written.
            if (comInfo.p_upperFrequency == 0)
            {
                WriteCompensationInformationAmplifiers(comInfo);
                return;
            }

            WriteCompensationInformationStandardBandPart1(comInfo);
            WriteCompensationInformationStandardBandPart2(comInfo);
        }

        public void WriteCompensationInformationStandardBandPart2(CompensationInfo comInfo)
        {
            // Writes the 16-byte part 2 block: signature 17, p_mixer as four bytes at offsets
            // 1..4, and offsets 5..15 as zero.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_CALIBRATION_PART2_START, ADDR_CALIBRATION_PART2_SIZE, false);
            int addrIdx = 0;

            CnvtFloat cnv;
            cnv.fvalue = 0f;

            paramInfo.p_data = new byte[ADDR_CALIBRATION_PART2_SIZE];

            //Write back info from structure back to TALLALIN
            if (comInfo.p_signature != 17)
                comInfo.p_signature = 17;
            // The stored signature byte is always 17, and comInfo.p_signature is set to 17 before
            // it is copied.
            paramInfo.p_data[addrIdx++] = comInfo.p_signature;

            // The four byte fields are zeroed so the compiler treats them as assigned before they
            // are read. The float assignment then overwrites all four.
            cnv.byte0 = 0;
            cnv.byte1 = 0;
            cnv.byte2 = 0;
            cnv.byte3 = 0;
            cnv.fvalue = comInfo.p_mixer;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            // Store data back to the Instrument
            OpenConnection(m_ipAddress);

            WriteParameters(ref paramInfo);

            CloseConnection();

            SingletonLogger.Logger.Log.Instance.LogMsg(string.Format("Stored pot1 value 0x{0:X}", comInfo.p_pot1), SingletonLogger.Logger.Log.Level.INFO);
            SingletonLogger.Logger.Log.Instance.LogMsg(string.Format("Stored pot2 value 0x{0:X}", comInfo.p_pot2), SingletonLogger.Logger.Log.Level.INFO);
        }

        public void WriteVirtualGroundCompensationInformation(CompensationInfo comInfo)
        {
            // Writes p_pot1 and p_pot2 at address 105 as two big-endian 16-bit values, the layout
            // ReadVirtualGroundCompensation reads. For example, 0x1F4 and 0x64 give 01 F4 00 64,
            // and higher bits are dropped.
            ParameterInfo paramInfo = new ParameterInfo(105, 4, false);
            int addrIdx = 0;

            paramInfo.p_data = new byte[4];
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot1 >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot1) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot2 >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot2) & 0x00FF);

            // Store data back to the Instrument
            OpenConnection(m_ipAddress);

            WriteParameters(ref paramInfo);

            CloseConnection();
        }

        public void WriteCompensationInformationStandardBandPart1(CompensationInfo comInfo)
        {
            // Builds the 72-byte part 1 block in the order
            // ReadCompensationInformationStandardBandPart1 decodes, then writes it on its own
            // connection. Offsets 69..71 stay zero.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_CALIBRATION_START, ADDR_CALIBRATION_SIZE, false);
            int addrIdx = 0;

            CnvtFloat cnv;
            cnv.fvalue = 0f;

            paramInfo.p_data = new byte[ADDR_CALIBRATION_SIZE];

            //Write back info from structure back to TALLALIN
            if (comInfo.p_signature != 17)
                comInfo.p_signature = 17;
            paramInfo.p_data[addrIdx++] = comInfo.p_signature;

            cnv.byte0 = 0;
            cnv.byte1 = 0;
            cnv.byte2 = 0;
            cnv.byte3 = 0;
            // Each float is copied out byte by byte in host memory order. On a little-endian host,
            // 1.0f becomes 00 00 80 3F.
            cnv.fvalue = comInfo.p_stage1Ch1Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch1Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch2Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch2Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch3Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch3Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp10dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp20dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage3Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage3Amp10dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.byte0 = 0;
            cnv.byte1 = 0;
            cnv.byte2 = 0;
            cnv.byte3 = 0;
            cnv.fvalue = comInfo.p_stage3Amp20dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage3Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            // The pot values are written big-endian at offsets 57..60, so 0x1F4 becomes 01 F4.
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot1 >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot1) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot2 >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot2) & 0x00FF);

            // Converts a DateTime to whole seconds since the base. The cast truncates fractions, a
            // time before the base gives a negative count, and the count must fit an int. One hour
            // after the base gives 3600, written as 10 0E 00 00.
            TimeSpan ts = comInfo.p_current_calibration - new DateTime(1970, 1, 1);
            int secondsSince1970 = (int)ts.TotalSeconds;
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970) & 0xFF);
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970 >> 8) & 0xFF);
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970 >> 16) & 0xFF);
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970 >> 24) & 0xFF);

            ts = comInfo.p_next_calibration - new DateTime(1970, 1, 1);
            secondsSince1970 = (int)ts.TotalSeconds;
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970) & 0xFF);
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970 >> 8) & 0xFF);
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970 >> 16) & 0xFF);
            paramInfo.p_data[addrIdx++] = (byte)((secondsSince1970 >> 24) & 0xFF);

            // Store data back to the Instrument
            OpenConnection(m_ipAddress);

            WriteParameters(ref paramInfo);

            CloseConnection();
        }

        public void WriteCompensationInformationAmplifiers(CompensationInfo comInfo)
        {
            // Fills the 112-byte amplifier block with signature 17, the fourteen floats and the
            // two pot values at 57..60, leaving the remaining bytes zero. It then writes the block
            // on its own connection; timestamps and mixer are not written.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_CALIBRATION_BASEBAND_START, ADDR_CALIBRATION_BASEBAND_SIZE, false);
            int addrIdx = 0;

            CnvtFloat cnv;
            cnv.fvalue = 0f;

            // The buffer matches the request length; the 61 bytes filled below fit in it.
            paramInfo.p_data = new byte[ADDR_CALIBRATION_BASEBAND_SIZE];

            //Write back info from structure back to TALLALIN
            if (comInfo.p_signature != 17)
                comInfo.p_signature = 17;
            paramInfo.p_data[addrIdx++] = comInfo.p_signature;

            cnv.byte0 = 0;
            cnv.byte1 = 0;
            cnv.byte2 = 0;
            cnv.byte3 = 0;
            cnv.fvalue = comInfo.p_stage1Ch1Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch1Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch2Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch2Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch3Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage1Ch3Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp10dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp20dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage2Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage3Amp0dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage3Amp10dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.byte0 = 0;
            cnv.byte1 = 0;
            cnv.byte2 = 0;
            cnv.byte3 = 0;
            cnv.fvalue = comInfo.p_stage3Amp20dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            cnv.fvalue = comInfo.p_stage3Amp30dB;
            paramInfo.p_data[addrIdx++] = cnv.byte0;
            paramInfo.p_data[addrIdx++] = cnv.byte1;
            paramInfo.p_data[addrIdx++] = cnv.byte2;
            paramInfo.p_data[addrIdx++] = cnv.byte3;

            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot1 >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot1) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot2 >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((comInfo.p_pot2) & 0x00FF);

            // Store data back to the Instrument
            OpenConnection(m_ipAddress);

            WriteParameters(ref paramInfo);

            CloseConnection();
        }

        public void ReadStatisticsInformation(ref StatisticsInfo statInfo)
        {
            // Reads the 16-byte statistics block and rebuilds three 24-bit counters from
            // little-endian bytes. For example, 10 27 00 at offsets 1..3 gives p_bootup = 10000,
            // and offsets 10..15 are not decoded.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_STATISTICS_START, ADDR_STATISTICS_SIZE, true);

            OpenConnection(m_ipAddress);

            ReadParameters(ref paramInfo);

            CloseConnection();

            int addrIdx = 0;
            // The signature byte is copied without a check.
            statInfo.p_signature = paramInfo.p_data[addrIdx++];

            statInfo.p_bootup = paramInfo.p_data[addrIdx++];
            statInfo.p_bootup = statInfo.p_bootup | (paramInfo.p_data[addrIdx++] << 8);
            statInfo.p_bootup = statInfo.p_bootup | (paramInfo.p_data[addrIdx++] << 16);
            statInfo.p_uptime = paramInfo.p_data[addrIdx++];
            statInfo.p_uptime = statInfo.p_uptime | (paramInfo.p_data[addrIdx++] << 8);
            statInfo.p_uptime = statInfo.p_uptime | (paramInfo.p_data[addrIdx++] << 16);
            statInfo.p_nrMeasurements = paramInfo.p_data[addrIdx++];
            statInfo.p_nrMeasurements = statInfo.p_nrMeasurements | (paramInfo.p_data[addrIdx++] << 8);
            statInfo.p_nrMeasurements = statInfo.p_nrMeasurements | (paramInfo.p_data[addrIdx++] << 16);
        }

        public void WriteStatisticsInformation(StatisticsInfo statInfo)
        {
            // Writes the three counters as 24-bit little-endian values in the layout
            // ReadStatisticsInformation decodes. Bits above 24 are dropped, so 0x1000000 is stored
            // as 0, and offsets 10..15 are written as zero.
            ParameterInfo paramInfo = new ParameterInfo(ADDR_STATISTICS_START, ADDR_STATISTICS_SIZE, false);

            int addrIdx = 0;

            paramInfo.p_data = new byte[ADDR_STATISTICS_SIZE];
            // The written signature is always 16, whatever statInfo.p_signature holds.
            paramInfo.p_data[addrIdx++] = 16;

            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_bootup) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_bootup >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_bootup >> 16) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_uptime) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_uptime >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_uptime >> 16) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_nrMeasurements) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_nrMeasurements >> 8) & 0x00FF);
            paramInfo.p_data[addrIdx++] = (byte)((statInfo.p_nrMeasurements >> 16) & 0x00FF);

            // Store data back to the Instrument
            OpenConnection(m_ipAddress);

            WriteParameters(ref paramInfo);

            CloseConnection();
        }

        public void UploadKey(byte[] key, ref string replyMsg, ref int replyCode)
        {
            // Runs two exchanges on one connection: the key length first, which must be accepted,
            // then the key bytes. The device's reply text and code come back through replyMsg and
            // replyCode, and the finally block closes the connection on success and on failure.
            byte[] message = new byte[100];
            int length;

            OpenConnection(m_ipAddress);

            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending key to device");

                // The first message carries only key.Length. A null key throws here, before
                // anything is sent.
                m_tm.CreateKeySizeUploadMessage(key.Length, ref message, out length);
                client.Send(message, length, SocketFlags.None);

                // receive reply
                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No key size reply message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                // extract reply
                if (m_tm.HandleKeySizeUploadReply(data, readbytes) != 0)
                {
                    string s = "No correct key size reply message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                ReportProcessInfo("Key reply size message successful.");

                // send key
                ReportProcessInfo("Sending key to device");
                // The key itself is sent only after the size reply was accepted, reusing the same
                // 100-byte build buffer.
                m_tm.CreateKeyUploadMessage(key, ref message, out length);
                client.Send(message, length, SocketFlags.None);

                // receive reply
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No key reply message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                // extract reply
                if (m_tm.HandleKeyReplyMessage(ref replyMsg, ref replyCode, data, readbytes) != 0)
                {
                    string s = "No correct key reply message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                ReportProcessInfo("Key reply message successful.");
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                CloseConnection();
            }
        }

        public void ReadTemperature(out float temperature)
        {
            // Reads the temperature sensor in one exchange on its own connection. The handler
            // decodes the reply into temperature, and the finally block closes the connection
            // whatever the outcome.
            byte[] message = new byte[100];
            int length;

            OpenConnection(m_ipAddress);

            client.ReceiveTimeout = TIMEOUT;
            try
            {
                ReportProcessInfo("Sending read DS18B20 request");
                m_tm.CreateDS18B20ReadMessage(ref message, out length);
                client.Send(message, length, SocketFlags.None);

                int readbytes;
                try
                {
                    readbytes = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    string s = "No DS18B20 reply message received ";
                    ReportProcessInfo(s);
                    throw new Exception(s + e.Message);
                }

                // A nonzero code means the reply was not accepted as a temperature reply.
                if (m_tm.HandleDS18B20ReplyMessage(data, readbytes, out temperature) != 0)
                {
                    string s = "No read DS18B20 message ";
                    ReportProcessInfo(s);
                    throw new Exception(s);
                }

                ReportProcessInfo("DS18B20 read completed.");
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                CloseConnection();
            }
        }

        // Structure and constants to convert signed float to unsigned bytes.
        [StructLayout(LayoutKind.Explicit)]
        public struct CnvtFloat
        {
            /// <summary>
            /// All five fields overlay the same 4 bytes, so writing fvalue and reading
            /// byte0..byte3, or the reverse, reinterprets the float's bits without conversion.
            /// byte0 is the lowest memory address, which is the least significant byte on a
            /// little-endian host.
            /// </summary>
            [FieldOffset(0)] public float fvalue;
            [FieldOffset(0)] public byte byte0;
            [FieldOffset(1)] public byte byte1;
            [FieldOffset(2)] public byte byte2;
            [FieldOffset(3)] public byte byte3;
        }
    }
}
