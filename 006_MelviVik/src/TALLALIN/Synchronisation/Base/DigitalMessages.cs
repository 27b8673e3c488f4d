/*
 * Builds and checks the fixed-layout binary frames exchanged with a device. Every frame starts
 * with 0x02 and carries its total length, from STX through ETX, high byte first in bytes 1 and 2.
 * Byte 3 holds the type and the last byte is 0x03. Create methods write a request into a
 * caller-supplied buffer and return its length. Handle methods check a reply byte by byte and
 * return 0 or a negative code for the first byte that fails, and in every pair handled here the
 * reply type is the request type plus one (0x20 answered by 0x21). The class keeps no state beyond
 * its constant type bytes.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace MelviVik.TALLALIN.Synchronisation.Base
{
    class DigitalMessages
    {
        /// <summary>
        /// Type bytes written at index 3; each request type is even and its reply is the next odd
        /// value.
        /// </summary>
        private const byte TYPE_DS18B20READREQUEST = 0x54;
        private const byte TYPE_DS18B20READREPLY = 0x55;
        private const byte TYPE_EEPROMREADREQUEST = 0x60;
        private const byte TYPE_EEPROMREADREQUESTACK = 0x61;
        private const byte TYPE_EEPROMREADDATA = 0x62;
        private const byte TYPE_EEPROMREADDATAREPLY = 0x63;
        private const byte TYPE_EEPROMWRITEREQUEST = 0x70;
        private const byte TYPE_EEPROMWRITEREQUESTACK = 0x71;
        private const byte TYPE_EEPROMWRITEDATA = 0x72;
        private const byte TYPE_EEPROMWRITEDATAREPLY = 0x73;
        private const byte TYPE_DS2431IDREADREQUEST = 0x74;
        private const byte TYPE_DS2431IDREADREPLY = 0x75;
        private const byte TYPE_KEYSIZEUPLOADREQUEST = 0x76;
        private const byte TYPE_KEYSIZEUPLOADREPLY = 0x77;
        private const byte TYPE_KEYUPLOADREQUEST = 0x78;
        private const byte TYPE_KEYUPLOADREPLY = 0x79;
        // These type bytes are not in the sources that came with the program: they were picked
        // among the unused ones, and the instrument stand-in (stubs/Instrument) uses the same.
        private const byte TYPE_RUNCMDREQUEST = 0x34;
        private const byte TYPE_RUNCMDREQUESTACK = 0x35;
        private const byte TYPE_RUNCMD = 0x36;
        private const byte TYPE_RUNCMDACK = 0x37;
        private const byte TYPE_SETTIMEDATE = 0x50;
        private const byte TYPE_SETTIMEDATEACK = 0x51;
        private const byte TYPE_DS2438READPAGE = 0x56;
        private const byte TYPE_DS2438READPAGEREPLY = 0x57;
        private const byte TYPE_DS2438WRITEPAGE = 0x58;
        private const byte TYPE_DS2438WRITEPAGEACK = 0x59;

        /// <summary>
        /// Six-byte frame 02 00 06 20 00 03. The length is set first because bytes 1 and 2 are
        /// computed from it, and message must hold at least 6 bytes or indexing throws.
        /// </summary>
        public void CreateCopyCmdMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x20;
            message[4] = 0;
            message[5] = 0x03;
        }

        /// <summary>
        /// Checks the reply to CreateCopyCmdMessage with the code table listed at HandleAckMessage.
        /// A nonzero status at index 4 is returned as is, a positive 1..255, rather than -6, so
        /// callers must treat any nonzero result as failure.
        /// </summary>
        public int HandleCopyCmdAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x21)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return data[4];
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Same six-byte shape as the copy command, type 0x30.
        /// </summary>
        public void CreateProcessRequestMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x30;
            message[4] = 0;
            message[5] = 0x03;
        }

        /// <summary>
        /// Like HandleCopyCmdAckMessage, this returns the nonzero status byte itself as a positive
        /// code.
        /// </summary>
        public int HandleProcessRequestAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x31)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return data[4];
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Frames a string one byte per char as STX, two length bytes, type 0x10, the chars and
        /// ETX, so the length is n + 5. Each char is cast to byte, keeping only its low 8 bits.
        /// Example: "ab" gives 02 00 07 10 61 62 03, and the buffer needs at least n + 5 bytes.
        /// </summary>
        public void CreateFileNameAckMessage(string filename, ref byte[] message, out int length)
        {
            char[] cmsg = new char[filename.Length];

            length = filename.Length + 5;
            cmsg = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x10;

            int i;

            for (i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cmsg[i];
            }

            // After the loop i equals filename.Length, so ETX lands right after the last char; an
            // empty name gives 02 00 05 10 03.
            message[4 + i] = 0x03;
        }

        /// <summary>
        /// A nonzero status at index 4 gives -6 here, not the status itself; the other codes follow
        /// the table at HandleAckMessage.
        /// </summary>
        public int HandleFileNameAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x11)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Same n + 5 layout as CreateFileNameAckMessage with type 0x18; its reply is checked
        /// against type 0x19.
        /// </summary>
        public void CreateSourceFileMessage(string filename, ref byte[] message, out int length)
        {
            char[] cmsg = new char[filename.Length];

            length = filename.Length + 5;
            cmsg = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x18;

            int i;

            for (i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cmsg[i];
            }

            message[4 + i] = 0x03;
        }

        public int HandleSourceFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x19)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Carries a name in the same n + 5 layout, type 0x32.
        /// </summary>
        public void CreateProcessStopMessage(string filename, ref byte[] message, out int length)
        {
            char[] cmsg = new char[filename.Length];

            length = filename.Length + 5;
            cmsg = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x32;

            int i;

            for (i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cmsg[i];
            }

            message[4 + i] = 0x03;
        }

        public int HandleProcessStopAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x33)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Same n + 5 layout, type 0x16.
        /// </summary>
        public void CreateTargetFileMessage(string filename, ref byte[] message, out int length)
        {
            char[] cmsg = new char[filename.Length];

            length = filename.Length + 5;
            cmsg = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x16;

            int i;

            for (i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cmsg[i];
            }

            message[4 + i] = 0x03;
        }

        public int HandleTargetFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x17)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Reads the size of the local file through FileInfo.Length, which throws if the file does
        /// not exist. It frames the size as 13 bytes: header, 8 size bytes low byte first, then ETX
        /// with no zero status byte before it. filesize hands the full size back to the caller.
        /// </summary>
        public void CreateFileSizeMessage(string filename, ref byte[] message, out int length, out long filesize)
        {
            FileInfo fi = new FileInfo(filename);

            length = 13;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x12;

            filesize = fi.Length;

            int i;

            // Takes one byte per pass, lowest first: a 1000-byte file gives E8 03 00 00 00 00 00
            // 00, since 1000 = 3 * 256 + 232.
            for (i = 0; i < 8; i++)
            {
                message[4 + i] = (byte)(filesize % 256);
                filesize = filesize / 256;
            }

            // The loop divided filesize down to 0, so it is read again to give the caller the real
            // size.
            filesize = fi.Length;

            // i is 8 after the loop, so ETX goes at index 12.
            message[4 + i] = 0x03;
        }

        /// <summary>
        /// Six-byte command, type 0x08.
        /// </summary>
        public void CreateFileUploadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x08;
            message[4] = 0;
            message[5] = 0x03;
        }

        public int HandleFileUploadAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x09)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Six-byte command, type 0x06.
        /// </summary>
        public void CreateFileCopyMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x06;
            message[4] = 0;
            message[5] = 0x03;
        }

        public int HandleFileCopyAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x07)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Checks the reply to CreateFileSizeMessage, type 0x12 answered by 0x13.
        /// </summary>
        public int HandleFileSizeAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x13)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Six-byte command, type 0x40.
        /// </summary>
        public void CreateDownloadFileMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x40;
            message[4] = 0;
            message[5] = 0x03;
        }

        public int HandleDownloadFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x41)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Name frame in the n + 5 layout, type 0x42.
        /// </summary>
        public void CreateDownloadFileNameMessage(string filename, ref byte[] message, out int length)
        {
            char[] cmsg = new char[filename.Length];

            length = filename.Length + 5;
            cmsg = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x42;

            int i;

            for (i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cmsg[i];
            }

            message[4 + i] = 0x03;
        }

        /// <summary>
        /// Success here needs status 0x01 at index 4, not 0x00 as elsewhere; a 0x00 status gives
        /// -6.
        /// </summary>
        public int HandleDownloadFileNameReplyMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != 0x43)
            {
                return (-5);
            }

            if (data[4] != 0x01)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Six-byte request, type 0x44; it always returns 0.
        /// </summary>
        public int CreateDownloadFileSizeRequestMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x44;
            message[4] = 0x00;
            message[5] = 0x03;

            return (0);
        }

        /// <summary>
        /// Parses the 10-byte size reply: header, four size bytes high byte first, a zero status,
        /// then ETX.
        /// </summary>
        public int HandleDownloadFileSizeReplyMessage(byte[] data, int size, out int filelength)
        {
            filelength = 0;

            if (size != 10)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x0a)
            {
                return (-4);
            }

            if (data[3] != 0x45)
            {
                return (-5);
            }

            // Shifts left by 8 before adding each next byte, so bytes 04..07 = 00 01 02 03 give
            // 0x00010203 = 66051. The value is stored before the status and ETX checks, so
            // filelength already holds it when -6 or -7 is returned. A top byte of 0x80 or more
            // makes the int negative.
            filelength = 0;
            filelength = filelength + data[0x04];
            filelength = filelength << 0x08;
            filelength = filelength + data[0x05];
            filelength = filelength << 0x08;
            filelength = filelength + data[0x06];
            filelength = filelength << 0x08;
            filelength = filelength + data[0x07];

            if (data[8] != 0x00)
            {
                return (-6);
            }

            if (data[9] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Six-byte command, type 0x46.
        /// </summary>
        public void CreateDownloadStartTransferMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = 0x46;
            message[4] = 0x00;
            message[5] = 0x03;
        }

        /// <summary>
        /// Six-byte request, type 0x74.
        /// </summary>
        public void CreateDS2431IDReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_DS2431IDREADREQUEST;
            message[4] = 0;
            message[5] = 0x03;
        }

        /// <summary>
        /// Expects 14 bytes: header, zero status, 8 ID bytes, then ETX.
        /// </summary>
        public int HandleDS2431IDReadMessage(byte[] data, int size, out long a_id)
        {
            long tmp = 0;
            a_id = 0;

            if (size != 14)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 14)
            {
                return (-4);
            }

            if (data[3] != TYPE_DS2431IDREADREPLY)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            // Builds the ID high byte first from bytes 5..12; if byte 5 is 0x80 or more the shifts
            // make the long negative. a_id is set before the ETX check, so it holds the value even
            // when -7 is returned.
            tmp = 0;
            tmp += data[5];
            tmp <<= 8;
            tmp += data[6];
            tmp <<= 8;
            tmp += data[7];
            tmp <<= 8;
            tmp += data[8];
            tmp <<= 8;
            tmp += data[9];
            tmp <<= 8;
            tmp += data[10];
            tmp <<= 8;
            tmp += data[11];
            tmp <<= 8;
            tmp += data[12];
            a_id = tmp;

            if (data[13] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Six-byte request, type 0x60, answered by type 0x61.
        /// </summary>
        public void CreateEepromReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_EEPROMREADREQUEST;
            message[4] = 0x00;
            message[5] = 0x03;
        }

        public int HandleEepromReadAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != TYPE_EEPROMREADREQUESTACK)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Ten-byte request: address and count each as two bytes high first, then a zero byte and
        /// ETX. Only the low 16 bits of each are sent, so an address of 0x12345 goes out as 23 45.
        /// </summary>
        public void CreateEepromReadDataMessage(int a_address, int a_length, ref byte[] message, out int length)
        {
            length = 10;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_EEPROMREADDATA;
            message[4] = (byte)((a_address >> 8) & 0xff);
            message[5] = (byte)(a_address & 0xff);
            message[6] = (byte)((a_length >> 8) & 0xff);
            message[7] = (byte)(a_length & 0xff);
            message[8] = 0x00;
            message[9] = 0x03;
        }

        /// <summary>
        /// Accepts any size from 6 up and checks only STX, type and ETX, not the length bytes or
        /// index 4. parameters is replaced by a new array of size - 5 bytes, holding everything
        /// from index 4 up to but not including ETX, so data[4] becomes parameters[0]. A 6-byte
        /// reply yields one byte.
        /// </summary>
        public int HandleEepromReadDataReplyMessage(byte[] data, int size, ref byte[] parameters)
        {
            if (size < 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[3] != TYPE_EEPROMREADDATAREPLY)
            {
                return (-5);
            }

            if (data[size - 1] != 0x03)
            {
                return (-7);
            }

            parameters = new byte[size - 5];
            for (int i = 0; i < (size - 5); i++)
            {
                parameters[i] = data[4 + i];
            }

            return 0;
        }

        /// <summary>
        /// Six-byte request, type 0x70, answered by type 0x71.
        /// </summary>
        public void CreateEepromWriteMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_EEPROMWRITEREQUEST;
            message[4] = 0x00;
            message[5] = 0x03;
        }

        public int HandleEepromWriteAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != TYPE_EEPROMWRITEREQUESTACK)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }


            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Builds the write frame: header, 16-bit address, 16-bit length, the parameter bytes, two 0
        /// bytes, then ETX. The caller's buffer must hold at least 11 + parameters.Length bytes.
        /// </summary>
        public void CreateEepromWriteDataMessage(int a_address, int a_length, byte[] parameters, ref byte[] message, out int length)

        {
            // 11 counts STX, two length bytes, type, two address bytes, two count bytes, two zero
            // bytes and ETX, so four parameter bytes give 15, sent as 00 0F. a_length is sent as
            // given and is not compared with parameters.Length.
            length = 11 + parameters.Length;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_EEPROMWRITEDATA;
            message[4] = (byte)((a_address >> 8) & 0xff);
            message[5] = (byte)(a_address & 0xff);
            message[6] = (byte)((a_length >> 8) & 0xff);
            message[7] = (byte)(a_length & 0xff);

            int i;

            for (i = 0; i < parameters.Length; i++)
                message[8 + i] = parameters[i];

            // i equals parameters.Length here, so the two zeros and ETX follow the last parameter
            // byte.
            message[8 + i] = 0x00;
            message[9 + i] = 0x00;
            message[10 + i] = 0x03;
        }

        public int HandleEepromWriteDataReplyMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != TYPE_EEPROMWRITEDATAREPLY)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Unlike most builders, this replaces the caller's buffer with a new 7-byte array. The
        /// payload is keysize + 5 high byte first, which is the frame length CreateKeyUploadMessage
        /// gives a key of keysize bytes: keysize 300 sends 305 as 01 31. No status byte comes
        /// before ETX.
        /// </summary>
        public void CreateKeySizeUploadMessage(int keysize, ref byte[] message, out int length)
        {
            length = 7;
            message = new byte[7];

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_KEYSIZEUPLOADREQUEST;
            message[4] = (byte)(((keysize + 5) >> 0x08) & 0xff);
            message[5] = (byte)((keysize + 5) & 0xff);
            message[6] = 0x03;
        }

        /// <summary>
        /// Expects the 6-byte reply of type 0x77 with zero status.
        /// </summary>
        public int HandleKeySizeUploadReply(byte[] data, int size)
        {
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != TYPE_KEYSIZEUPLOADREPLY)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }

        /// <summary>
        /// Allocates a new buffer of exactly keyArray.Length + 5 bytes and fills it as STX, length,
        /// type 0x78, the key bytes, then ETX with no status byte.
        /// </summary>
        public void CreateKeyUploadMessage(byte[] keyArray, ref byte[] message, out int length)
        {
            length = keyArray.Length + 5;
            message = new byte[length];

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_KEYUPLOADREQUEST;

            int i;

            for (i = 0; i < keyArray.Length; i++)
            {
                message[4 + i] = keyArray[i];
            }

            message[4 + i] = 0x03;
        }

        /// <summary>
        /// Accepts sizes from 6 up and checks only STX, type and ETX. replyCode takes byte 4, and
        /// reply gets bytes 5..size-2 as text, so a 6-byte reply gives an empty string. Both are
        /// left as they were when a negative code is returned.
        /// </summary>
        public int HandleKeyReplyMessage(ref string reply, ref int replyCode, byte[] data, int size)
        {
            if (size < 6)
            {
                return ((-1));
            }

            if (data[0] != 0x02)
            {
                return ((-2));
            }

            if (data[3] != TYPE_KEYUPLOADREPLY)
            {
                return ((-5));
            }

            if (data[size - 1] != 0x03)
            {
                return ((-7));
            }

            replyCode = data[4];
            byte[] cmdString = new byte[size - 6];

            for (int i = 0; i < (size - 6); i++)
            {
                cmdString[i] = data[5 + i];
                reply += data[5 + i].ToString();
            }

            // reply ends up as exactly the ASCII decoding of those bytes, whatever it held before;
            // ASCII decoding turns bytes above 0x7F into '?'.
            reply = Encoding.ASCII.GetString(cmdString);

            return 0;
        }

        /// <summary>
        /// Explicit layout places byte1..byte4 over the four bytes of myFloat, so writing the bytes
        /// and reading myFloat reinterprets them in the machine's byte order.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct Union
        {
            [FieldOffset(0)]
            internal byte byte1;
            [FieldOffset(1)]
            internal byte byte2;
            [FieldOffset(2)]
            internal byte byte3;
            [FieldOffset(3)]
            internal byte byte4;
            [FieldOffset(0)]
            internal float myFloat;
        }

        /// <summary>
        /// Parses a 10-byte reply: header, zero status, four float bytes at 5..8, then ETX.
        /// temperature is assigned only after every check passes, so it stays 0.0 on any error.
        /// </summary>
        public int HandleDS18B20ReplyMessage(byte[] data, int size, out float temperature)
        {
            temperature = 0.0f;

            if (size != 10)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x0a)
            {
                return (-4);
            }

            if (data[3] != TYPE_DS18B20READREPLY)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-5);
            }

            // BitConverter reads the four bytes in the machine's byte order, lowest byte first on
            // little-endian platforms such as x86 and x64.
            float f = BitConverter.ToSingle(data, 5);

            if (data[9] != 0x03)
            {
                return (-7);
            }

            temperature = f;
            return 0;

        }

        /// <summary>
        /// Six-byte request, type 0x54.
        /// </summary>
        public void CreateDS18B20ReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_DS18B20READREQUEST;
            message[4] = 0x00;
            message[5] = 0x03;
        }

        /// <summary>
        /// Gives 02 00 06 34 00 03 through CreateCommandMessage.
        /// </summary>
        public void CreateRunCmdRequestMessage(ref byte[] message, out int length)
        {
            CreateCommandMessage(TYPE_RUNCMDREQUEST, 0, ref message, out length);
        }

        public int HandleRunCmdRequestAckMessage(byte[] data, int size)
        {
            return HandleAckMessage(TYPE_RUNCMDREQUESTACK, data, size);
        }

        /// <summary>
        /// The command text as in CreateProcessStopMessage: one byte per char, length n + 5.
        /// </summary>
        public void CreateRunCmdMessage(string command, ref byte[] message, out int length)
        {
            // i ends at command.Length, putting ETX right after the text; an empty command gives
            // the 5-byte frame 02 00 05 36 03.
            length = command.Length + 5;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_RUNCMD;

            int i;

            for (i = 0; i < command.Length; i++)
            {
                message[4 + i] = (byte)command[i];
            }

            message[4 + i] = 0x03;
        }

        public int HandleRunCmdAckMessage(byte[] data, int size)
        {
            return HandleAckMessage(TYPE_RUNCMDACK, data, size);
        }

        /// <summary>
        /// 10-byte frame: the time as Unix seconds, 4 bytes low byte first (as the calibration
        /// dates are stored), a 0 byte, then ETX.
        /// </summary>
        public void CreateSetTimeDateMessage(DateTime time, ref byte[] message, out int length)
        {
            // Subtracting the epoch ignores DateTime.Kind, so a local time is counted as if it
            // were UTC, and the cast drops fractions of a second. Example: 100000 seconds is
            // 0x000186A0, sent as A0 86 01 00.
            int secondsSince1970 = (int)(time - new DateTime(1970, 1, 1)).TotalSeconds;

            length = 10;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_SETTIMEDATE;
            message[4] = (byte)(secondsSince1970 & 0xff);
            message[5] = (byte)((secondsSince1970 >> 8) & 0xff);
            message[6] = (byte)((secondsSince1970 >> 16) & 0xff);
            message[7] = (byte)((secondsSince1970 >> 24) & 0xff);
            message[8] = 0x00;
            message[9] = 0x03;
        }

        /// <summary>
        /// Expects the 6-byte ack of type 0x51 with zero status.
        /// </summary>
        public int HandleTimeAckMessage(byte[] data, int size)
        {
            return HandleAckMessage(TYPE_SETTIMEDATEACK, data, size);
        }

        /// <summary>
        /// Reads one 8-byte page of the battery monitor: 02 00 06 56 page 03.
        /// </summary>
        public void CreateDS2438ReadPageMessage(ref byte[] message, out int length, int page)
        {
            // page is cast to byte, so only its low 8 bits are sent; in this signature page comes
            // after length.
            CreateCommandMessage(TYPE_DS2438READPAGE, (byte)page, ref message, out length);
        }

        /// <summary>
        /// Parses the 14-byte reply: STX, length 14, type 0x57, status 0, the 8 page bytes, ETX.
        /// </summary>
        public int HandleDS2438ReadPageMessage(byte[] data, int size, out byte[] page)
        {
            // Allocated before the checks, so the caller always gets an 8-byte array, all zeros
            // when an error code is returned.
            page = new byte[8];

            if (size != 14)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 14)
            {
                return (-4);
            }

            if (data[3] != TYPE_DS2438READPAGEREPLY)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[13] != 0x03)
            {
                return (-7);
            }

            // Copied only after the ETX check passes.
            Array.Copy(data, 5, page, 0, 8);

            return 0;
        }

        /// <summary>
        /// Writes one 8-byte page of the battery monitor: 02 00 0E 58 page, 8 bytes, ETX.
        /// </summary>
        public void CreateDS2438WritePageMessage(ref byte[] message, out int length, int page, byte[] pageData)
        {
            // Fixed at 14: STX, two length bytes, type, page, 8 data bytes, then ETX with no
            // status byte. pageData needs at least 8 bytes, and only the first 8 are sent.
            length = 14;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_DS2438WRITEPAGE;
            message[4] = (byte)page;

            for (int i = 0; i < 8; i++)
            {
                message[5 + i] = pageData[i];
            }

            message[13] = 0x03;
        }

        /// <summary>
        /// Expects the 6-byte ack of type 0x59 with zero status.
        /// </summary>
        public int HandleDS2438WritePageMessage(byte[] data, int size)
        {
            return HandleAckMessage(TYPE_DS2438WRITEPAGEACK, data, size);
        }

        /// <summary>
        /// Fixed 6-byte request 02 00 06 type value 03, like the other plain commands.
        /// </summary>
        private void CreateCommandMessage(byte type, byte value, ref byte[] message, out int length)
        {
            // With length fixed at 6, bytes 1 and 2 are always 00 06.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = type;
            message[4] = value;
            message[5] = 0x03;
        }

        /// <summary>
        /// Checks a fixed 6-byte ack with the return codes of the other ack handlers.
        /// </summary>
        private int HandleAckMessage(byte type, byte[] data, int size)
        {
            // Return codes: -1 size not 6, -2 byte 0 not STX, -3 or -4 length bytes not 00 06, -5
            // type mismatch, -6 nonzero status, -7 last byte not ETX. Checking stops at the first
            // failure.
            if (size != 6)
            {
                return (-1);
            }

            if (data[0] != 0x02)
            {
                return (-2);
            }

            if (data[1] != 0x00)
            {
                return (-3);
            }

            if (data[2] != 0x06)
            {
                return (-4);
            }

            if (data[3] != type)
            {
                return (-5);
            }

            if (data[4] != 0x00)
            {
                return (-6);
            }

            if (data[5] != 0x03)
            {
                return (-7);
            }

            return 0;
        }
    }
}
