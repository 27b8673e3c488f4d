using System;
using System.Collections.Generic;
using System.Linq;
using Renci.SshNet;
using System.Windows.Forms;
using System.Threading;
using FSM.DotNetSSH;
using System.IO;
using System.Text.RegularExpressions;
using GARRALIA.SharedClasses;
using GARRALIA.SharedClasses.Helpers;
using GARRALIA.SharedClasses.Enums;

namespace MelviVik.RAPSODY
{
    public class GARRALIARapsodyCommunicationSSH
    {
        private const string CLICK_SELECT_BUTTON_VALUE = "SWITCH";

        SshClient sshClient;
        public ShellStream shellStream;

        GARRALIADeviceInfo m_deviceInfo;

        public DelegateClickSelectButton delegateClickSelectButton;
        public DelegateUpdateMsgSSHConsole delegateUpdateMsgSSHConsole;
        public DelegateShowMessageBox delegateShowMessageBox;


        bool isConnected;
        public GARRALIARapsodyCommunicationSSH(bool getInfo, bool startThread = false)
        {
            try
            {
                // get Setting content
                m_deviceInfo = new GARRALIADeviceInfo();

                // Connection can throw; the constructor rewraps it, keeping only the message.
                isConnected = Connection(1500, getInfo);

                if (startThread)
                {
                    Thread thread = new Thread(new ThreadStart(recvSSHData));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        public GARRALIARapsodyCommunicationSSH()
        {
            m_deviceInfo = new GARRALIADeviceInfo();
        }

        public bool p_IsConnected
        {
            get { return isConnected; }
        }


        public GARRALIADeviceInfo p_deviceInfo
        {
            get { return m_deviceInfo; }
        }

        /// <summary>
        /// Connection
        /// </summary>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        public bool Connection(int timeout = 1000, bool getInfo = true)
        {
            isConnected = false;
            try
            {
                //check if the device is connected
                if (GARRALIA2xxDriverInstallation.DeviceDetection.IsDeviceConnected(DeviceFamilyType.Rapsody))
                {
                    string ip = Utils.GetDeviceIPAdresse(DeviceFamilyType.Rapsody);

                    // get username and password
                    string username = Utils.GetDeviceUser(DeviceFamilyType.Rapsody);
                    string pwd = Utils.GetDevicePwd(DeviceFamilyType.Rapsody);

                    sshClient = new SshClient(ip, 22, username, pwd);

                    // Configuration du timeout
                    sshClient.ConnectionInfo.Timeout = System.TimeSpan.FromMilliseconds(timeout);

                    sshClient.Connect();

                    isConnected = true;

                    // Terminal size 80 columns by 60 rows, 600x800 pixels, 64 KiB buffer; the user
                    // name is passed as the terminal type string.
                    shellStream = sshClient.CreateShellStream(username, 80, 60, 600, 800, 65536);
                    // Leaves time for the login banner and first prompt to arrive before any
                    // command is sent through the shell.
                    System.Threading.Thread.Sleep(1500);

                    //get general info of the device
                    if (getInfo)
                        m_deviceInfo = GetGARRALIADeviceInfo();
                }
                else
                {
                    if (delegateShowMessageBox != null)
                        delegateShowMessageBox("The RAPsodyBox is not connected to PC.");
                }
            }
            catch (Exception e)
            {
                isConnected = false;
                sshClient?.Disconnect();
                sshClient = null;
                throw new Exception(e.Message);
            }

            return isConnected;
        }

        /// <summary>
        /// Run command form terminal SSH
        /// </summary>
        /// <param name="command">command</param>
        /// <param name="stdOut">result of the command</param>
        /// <returns></returns>
        public string RunCommandSimple(string command, ref string stdOut)
        {
            bool hasStdErr = false;
            string catchMessage = string.Empty;

            try
            {
                if (this.delegateUpdateMsgSSHConsole != null)
                {
                    this.delegateUpdateMsgSSHConsole(command);
                }

                // execute the command
                SshCommand sc = sshClient.RunCommand(command);

                // Any text on stderr is treated as a failure, even when the command also wrote
                // normal output. For "soxi" the stdout is appended after the error text so the
                // caller still gets both.
                if (sc.Error != string.Empty)
                {
                    hasStdErr = true;
                    catchMessage = sc.Error;
                    stdOut = catchMessage;

                    if (command.Contains("soxi"))
                    {
                        if (!sc.Result.Equals(string.Empty))
                        {
                            stdOut += "\n" + sc.Result;
                        }
                    }
                    
                    // The outer catch rethrows a new exception with the same message; exceptions
                    // from the SSH call itself are logged and rethrown too, leaving stdOut
                    // unchanged.
                    throw new Exception(catchMessage);
                }

                // read the result
                stdOut = sc.Result;

                // show the result in SSHConsole
                if (this.delegateUpdateMsgSSHConsole != null)
                {
                    this.delegateUpdateMsgSSHConsole(stdOut);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception : " + e.Message);

                throw new Exception(hasStdErr ? catchMessage : e.Message);
            }

            return stdOut;
        }

        /// <summary>
        /// Variant without console echo that never throws: returns stdout, or stderr when stdout is
        /// empty, or an empty string when the call itself fails.
        /// </summary>
        public string RunCommandSimple(string command)
        {
            string result = string.Empty;
            try
            {
                SshCommand sc = sshClient.RunCommand(command);
                result = sc.Result;

                // Callers such as GetVersion detect failures by looking for the tool's own prefix
                // ("cat:") in the returned text, which relies on stderr being returned here.
                if (result == string.Empty && sc.Error != string.Empty)
                {
                    result = sc.Error;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception : " + e.Message);
            }

            return result;
        }
        /// <summary>
        /// Run a command and get result
        /// </summary>
        /// <param name="command">command</param>
        /// <returns>result</returns>
        public string RunCommand(string command)
        {
            // result
            this.stdOut = string.Empty;
            try
            {
                // deactivate the data event
                readDataEvent = false;

                // write the command in the shell and read the result
                shellStream.Write(command + "\n");
                shellStream.Flush();
                Read(command);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception : " + e.Message);
            }
            finally
            {
                // activate the data event
                readDataEvent = true;
            }


            return stdOut;
        }
        /// <summary>
        /// Read the command response in the shell
        /// </summary>
        /// <param name="command">command</param>
        private void Read(string command)
        {
            try
            {
                // The shell answers asynchronously, late or in chunks; this pause gives the box time
                // to echo the command and start printing, then the answer is read up to the prompt
                // after the echoed command, waiting at most the connection timeout.
                System.Threading.Thread.Sleep(200);
                if (shellStream != null)
                    this.stdOut += shellStream.Expect(new Regex(Regex.Escape(command) + "[\\s\\S]*?:~\\$"), sshClient.ConnectionInfo.Timeout);
                // Read the result 
                while (shellStream != null && shellStream.DataAvailable)
                {
                    // read the result
                    this.stdOut += this.ReadShellStream();
                }

                if (stdOut != string.Empty)
                {
                    //remove the command content a the start
                    if (stdOut.IndexOf(command) != -1)
                    {
                        // Skips the echoed command plus the two characters after it, which assumes
                        // the shell echoes the command followed by a "\r\n" pair; a single "\n"
                        // echo would eat the first character of the real output.
                        stdOut = stdOut.Substring(stdOut.IndexOf(command) + command.Length + 2);
                    }

                    //remove the command content a the end
                    if (stdOut.Contains(":~$"))
                    {
                        // The prompt ":~$" marks where the shell is ready again; the output is cut
                        // at the last line break before the first prompt, so prompt text never
                        // ends up in the result.
                        int indexEndOfResponseCommand = GetIndexEndOfResponseCommand(stdOut);

                        if(indexEndOfResponseCommand != -1)
                        {
                            stdOut = stdOut.Substring(0, indexEndOfResponseCommand);
                        }
                    }
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Get index of the end of the response of the command in the SSH (this function is used to read the terminal Linux)
        /// </summary>
        /// <param name="response">SSH response</param>
        /// <returns>index of end of the response of the command</returns>
        private int GetIndexEndOfResponseCommand(string response)
        {
            int index = -1;
            // Walks backwards from the first ":~$" and stops at the first '\r' or '\n' found. With
            // no line break before the prompt it returns -1 and the caller keeps the whole text.
            for(int i = response.IndexOf(":~$"); i >= 0 && index == - 1 ; i--)
            {
                if(response.ElementAt(i).Equals('\r') || response.ElementAt(i).Equals('\n'))
                {
                    index = i;
                }
            }

            return index;
        }

        public static void ReplaceReturnLine(ref string stringToReplace)
        {
            stringToReplace = stringToReplace.Replace("\r",string.Empty).Replace("\n",string.Empty);
        }

        public string CreateDirectoryInRAPsodyBox(string pathDirectory)
        {
            string stdout_ = string.Empty;

            try
            {
                RunCommandSimple("mkdir " + pathDirectory, ref stdout_);
            }
            catch(Exception e)
            {
                if (this.delegateUpdateMsgSSHConsole != null)
                {
                    this.delegateUpdateMsgSSHConsole(stdout_);
                }
            }

            return stdout_;
        }
        /// <summary>
        /// Check if a file or a directory exist in the RAPsodyBox
        /// </summary>
        /// <param name="pathFileOrDirectory">file path</param>
        /// <returns></returns>
        public bool DirectoryOrFileExistInRAPsodyBox(string pathFileOrDirectory, DirectoryOrFile dir_file)
        {
            bool isExist = false;
            string response = string.Empty;

            try
            {
                // check if the directory is sexist in the RAPsodyBox
                if (dir_file == DirectoryOrFile.DIRECTORY)
                {
                    RunCommandSimple("ls " + pathFileOrDirectory, ref response);

                    // Existence is judged from the text: ls reports a missing path with a message
                    // starting "ls:". When RunCommandSimple throws on stderr, the catch leaves
                    // isExist false.
                    if (!response.Contains("ls:"))
                        isExist = true;
                }
                // check if the file exist in the RAPsodyBox
                else if (dir_file == DirectoryOrFile.FILE)
                {
                    // A file is probed by printing it in full, so large files are transferred just
                    // to test existence.
                    RunCommandSimple("cat " + pathFileOrDirectory, ref response);

                    if (!response.Contains("cat:"))
                        isExist = true;
                }
            }
            catch (Exception e)
            {
                if (this.delegateUpdateMsgSSHConsole != null)
                {
                    this.delegateUpdateMsgSSHConsole(response);
                }
            }

            return isExist;
        }

        public enum DirectoryOrFile
        {
            DIRECTORY,
            FILE
        }

        /// <summary>
        /// Disconnected the SSH connexion
        /// </summary>
        public void DisconnectionSSH()
        {
            try
            {
                isConnected = false;

                // set the led back to timer mode
                RunCommandSimple("echo timer | sudo tee /sys/class/leds/led0/trigger");

                sshClient.Disconnect();
                shellStream.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR - ConnectionSSH : " + e.Message);
            }
        }

        /// <summary>
        /// Read the PCB number and Equipement number in GARRALIA/serial
        /// </summary>
        /// <returns>Equipment number</returns>
        public long GetEquipmentNumberWithFile()
        {
            long eqNumber = 0;

            string line = string.Empty;


            // Read content File serial
            line = RunCommandSimple("cat /home/pi/GARRALIA/serial");

            //line first
            if (line != string.Empty)
                line = line.Substring(0, 9);

            if (long.TryParse(line, out eqNumber))
            {
                m_deviceInfo.p_EquipmentNr = eqNumber;
                m_deviceInfo.p_EquipmentNr = m_deviceInfo.p_EquipmentNr;
            }

            return eqNumber;
        }
        /// <summary>
        /// Reads the PCB in file /GARRALIA/serial
        /// </summary>
        /// <returns>PCB number</returns>
        public int GetPCBNumberWithFile()
        {
            int pcbNumber = 0;

            try
            {
                string line = string.Empty;

                // Read File serial
                line = RunCommandSimple("cat /home/pi/GARRALIA/serial");

                if (line != string.Empty)
                {
                    // skip the first line
                    int indexLine = line.IndexOf('\n');
                    if (indexLine != -1)
                        line = line.Substring(indexLine + 1);

                    //Remove all character after the second line
                    indexLine = line.IndexOf('\n');
                    if (indexLine != -1)
                        line = line.Substring(0, indexLine);
                }

                //Conversion in int
                bool valid = int.TryParse(line, out pcbNumber);

                // A zero result, from a failed parse or a stored 0, falls back to reading the PCB
                // number from the EEPROM at 0x10.
                if (pcbNumber == 0)
                {
                    pcbNumber = GetPcbNbr();
                }
                else if (valid)
                {
                    m_deviceInfo.p_PcbNr = pcbNumber;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            return pcbNumber;
        }
        /// <summary>
        /// Read GARRALIA/serial and return PCB serial ID
        /// </summary>
        /// <returns>String serial number PCB</returns>
        public string GetPCBSerialIdWithFile()
        {
            string serialNumber = string.Empty;
            try
            {
                serialNumber = RunCommandSimple("cat /home/pi/GARRALIA/serial");

                if (serialNumber != string.Empty && serialNumber.Contains("\n"))
                {
                    // The serial ID is taken as everything from the first "0X"; the marker and the
                    // line breaks are then stripped, e.g. "...\n0X1A2B\n" gives "1A2B".
                    int indexFirstCharOfSerialID = serialNumber.IndexOf("0X");

                    // Without "0X" (e.g. cat's error text) there is no serial ID.
                    serialNumber = indexFirstCharOfSerialID != -1 ? serialNumber.Substring(indexFirstCharOfSerialID) : string.Empty;
                }

                serialNumber = serialNumber.Replace("\n", string.Empty).Replace("0X", string.Empty);
                m_deviceInfo.p_PcbSerialId = serialNumber;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            return serialNumber;
        }


        /// <summary>
        /// Returns hexadecimal data at the specified address
        /// </summary>
        /// <param name="address">address</param>
        /// <param name="nbByte">Number of byte to read</param>
        /// <returns></returns>
        public List<string> ReadMemory(string address, int nbByte)
        {
            string[] returnData = new string[nbByte];

            for (int i = 0; i < nbByte; i++)
            {
                // Each byte is a separate i2cget on bus 1 at chip address 0x50, run through the
                // interactive shell, so every byte costs at least the 200 ms wait in Read.
                returnData[i] = RunCommand("i2cget -y 1 0x50 " + address);

                // remove the return line
                ReplaceReturnLine(ref returnData[i]);

                // add 1 to the address hexadecimal
                int addressInt = int.Parse(address.Substring(2));
                addressInt++;
                address = "0x" + addressInt.ToString();
            }


            // return result
            return returnData.ToList<string>();
        }
        /// <summary>
        /// Records hexadecimal data in memory at a specified address
        /// </summary>
        /// <param name="address">address</param>
        /// <param name="data">data in hexadecimal</param>
        /// <param name="isHexa">data is in hexadecimal</param>
        public void WriteMemory(string address, string data, bool isHexa = false)
        {
            if (!isHexa)
                RunCommand("i2cset -y 1 0x50 " + address + data + " i");
            else
            {
                // decomposed the 4 bytes of Data in separated byte   
                List<string> dataHexa = new List<string>(DecomposedHexaNumber(data));

                // Create dataString
                data = string.Empty;
                for (int i = 0; i < dataHexa.Count; i++)
                    data += "0x" + dataHexa.ElementAt(i) + " ";

                RunCommand("i2cset -y 1 0x50 " + address + data + " i");
            }
        }

        /// <summary>
        /// Decomposed an hexadecimal number in list of element
        /// </summary>
        /// <param name="number">number</param>
        public List<string> DecomposedHexaNumber(string number)
        {
            List<string> decomposedNumber = new List<string>();

            // complete to full bytes
            if (number.Length % 2 != 0)
                number = "0" + number;

            // Relies on an even length after padding; each pass removes exactly two characters, so
            // the loop ends at zero length.
            while (number.Length > 0)
            {
                // add the element to the list
                string element = number.Substring(0, 2);
                decomposedNumber.Add(element);

                // decompose the remaining elements
                if (number.Length > 0)
                    number = number.Substring(2);
            }

            return decomposedNumber;
        }

        /// <summary>
        /// Convert an hexadecimal input to an int
        /// </summary>
        /// <param name="hex">hexadecimal number</param>
        /// <returns>number in int</returns>
        public static int ConvertHexToInt(string hex)
        {
            int number = 0;

            try
            {
                // Input is the concatenated hex digits without "0x", e.g. "0001E240" gives 123456.
                // Parse failures and values over int range return 0.
                number = System.Convert.ToInt32(hex, 16);
            }
            catch (Exception e) { }

            return number;
        }

        /// <summary>
        /// Gets the version detained by RAPsodyBox
        /// </summary>
        /// <returns>Updage package version identifier</returns>
        public string GetVersion()
        {
            string version = "0";

            string response = RunCommandSimple("cat /home/pi/GARRALIA/RAPsodyBoxUpdatePackage.log");

            if (response != string.Empty && !response.Contains("cat:"))
            {
                // The version follows the last '#' in the log with its dots removed, e.g.
                // "...#1.2.3" gives "123". The result is "0" when the file is missing or has no
                // '#'.
                response = response.Replace("\n",string.Empty);
                int index = response.LastIndexOf("#");

                if(index != -1)
                {
                    // get the content after the #
                    response = response.Substring(index + 1);

                    // remove the "."
                    version = response.Replace(".", string.Empty);
                }
            }

            return version;
        }
        /// <summary>
        /// Read PCB issue in memory
        /// </summary>
        /// <returns>Issue </returns>
        public int GetIssue()
        {
            //Read adress,Nb of byte to read
            int issue = 0;

            try
            {
                List<string> returnData = ReadMemory("0x20", 1);

                // Get Result (delete 0x)
                string returnValueTotal = string.Empty;
                for (int i = 0; i < returnData.Count; i++)
                    returnValueTotal += (returnData.ElementAt(i)).Substring(2);

                // convert byte in int
                issue = ConvertHexToInt(returnValueTotal);

                // 255 (0xFF) is what an unprogrammed EEPROM byte reads as, so it is not stored as
                // the issue.
                if (issue != 255)
                {
                    m_deviceInfo.p_PcbIssue = issue;
                }
            }
            catch (ArgumentOutOfRangeException e)
            {

                throw new ArgumentOutOfRangeException(e.Message);
            }

            return issue;
        }

        /// <summary>
        /// Read Equipment number in memory
        /// </summary>
        /// <returns>Equipment number</returns>
        public Int64 GetEqNbr()
        {
            Int64 eqNumber = 0;

            try
            {
                List<string> returnData = ReadMemory("0x01", 4);

                // delete 0x
                string returnValueTotal = string.Empty;
                for (int i = 0; i < returnData.Count; i++)
                    returnValueTotal += (returnData.ElementAt(i)).Substring(2);

                // Four bytes are converted into a 32-bit int, so stored values of 0x80000000 and
                // above come out negative.
                m_deviceInfo.p_EquipmentNr = eqNumber = ConvertHexToInt(returnValueTotal);
                m_deviceInfo.p_EquipmentNr = m_deviceInfo.p_EquipmentNr;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }


            return eqNumber;
        }

        /// <summary>
        /// Read PCB number in memory
        /// </summary>
        /// <returns>Number PCB</returns>
        public int GetPcbNbr()
        {
            int pcbNumber = 0;

            try
            {
                List<string> returnData = ReadMemory("0x10", 4);

                // delete 0x
                string returnValueTotal = string.Empty;
                for (int i = 0; i < returnData.Count; i++)
                {
                    // Empty reads are skipped instead of throwing, so a missing byte shortens the
                    // number instead of failing the whole read.
                    if (!returnData.ElementAt(i).Equals(string.Empty))
                        returnValueTotal += (returnData.ElementAt(i)).Substring(2);
                }

                if (!returnValueTotal.Equals(string.Empty))
                    pcbNumber = ConvertHexToInt(returnValueTotal);

                m_deviceInfo.p_PcbNr = pcbNumber;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }


            return pcbNumber;
        }

        /// <summary>
        /// Read Batch in memory
        /// </summary>
        public void GetBatch()
        {
            try
            {
                // Read adress,Nb of byte to read
                List<string> returnData = ReadMemory("0x50", 3);

                // convert hexa to int
                m_deviceInfo.p_BatchNr = Convert.ToInt32(AddZeroAtNumber(ConvertHexToInt(returnData.ElementAt(0))));
                m_deviceInfo.p_BatchMonth = Convert.ToInt32(AddZeroAtNumber(ConvertHexToInt(returnData.ElementAt(1))));
                m_deviceInfo.p_BatchYear = Convert.ToInt32(AddZeroAtNumber(ConvertHexToInt(returnData.ElementAt(2))));
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// read Calibration number in memory
        /// </summary>
        public void GetCalib()
        {
            // read address,Nb of byte to read
            List<string> returnData = ReadMemory("0x40", 3);

            List<int> calibNumbers = new List<int>();
            for (int i = 0; i < returnData.Count; i++)
            {
                // add the number in the list after convert in int
                calibNumbers.Add(ConvertHexToInt((returnData.ElementAt(i)).Substring(2)));
            }
        }
        /// <summary>
        /// Add Zero at number if the numnber is &lt; at 10
        /// </summary>
        /// <param name="number">input number</param>
        /// <returns>output number</returns>
        private string AddZeroAtNumber(int number)
        {
            try
            {
                if (number < 10)
                    return 0 + number.ToString();
            }
            catch (Exception e) { }

            return (number.ToString());
        }

        /// <summary>
        /// Read All different element on the flash memory
        /// </summary>
        public void ReadData()
        {
            GetIssue();
            GetEqNbr();
            GetPcbNbr();
            GetPCBSerialIdWithFile();
            GetBatch();
        }

        /// <summary>
        /// Read data in file serial and the memory to get all information on device
        /// </summary>
        public void ReadDataFromSerialFile()
        {
            // GetIssue and GetBatch still read the EEPROM; the equipment and PCB numbers come from
            // the serial file, with the PCB number falling back to the EEPROM.
            GetIssue();
            GetPCBSerialIdWithFile();
            GetEquipmentNumberWithFile();
            GetPCBNumberWithFile();
            GetBatch();
        }

        /// <summary>
        /// Set Batchnumber in memory
        /// </summary>
        public void SetBatch(string batchNo, string batchMonth, string batchYear)
        {
            // concatenate data to write
            string data = int.Parse(batchNo).ToString() + " " + int.Parse(batchMonth).ToString() + " " + int.Parse(batchYear).ToString();

            // Write Data
            WriteMemory("0x50 ", data);
        }

        /// <summary>
        /// set the PCB number in the flash memory
        /// </summary>
        /// <param name="pcbNo">PCBno in int</param>
        public void SetPcbNbr(int pcbNo)
        {
            //convert int in hexadecimal
            string hexIntPcbNo = ConvertIntToHex(pcbNo);

            //write the command to set pcbNo
            WriteMemory("0x10 ", hexIntPcbNo, true);
        }

        /// <summary>
        /// set the eq number in the flash memory
        /// </summary>
        /// <param name="eqNo">eqno in int</param>
        public void SetEqNbr(long eqNo)
        {
            //convert int in hexadecimal
            string hexIntEqNo = ConvertIntToHex(int.Parse(eqNo.ToString()));

            //write the command to set pcbNo
            WriteMemory("0x01 ", hexIntEqNo, true);
        }

        /// <summary>
        /// set the device type in the Flash memory
        /// </summary>
        /// <param name="devicetype">device Type : GARRALIA Checker or RAPsody</param>
        public void SetDeviceType(DeviceType devicetype)
        {
            byte devicetypebyte = (byte)devicetype;

            string devicetypeString = devicetypebyte.ToString();

            // Write Data
            WriteMemory("0x30 ", devicetypeString);
        }

        /// <summary>
        /// Set issue PCB in the flash memory
        /// </summary>
        public void SetIssue()
        {
            try
            {
                // Write Data
                WriteMemory("0x20 ", "2");
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Set Calbration number in Flash memory
        /// </summary>
        public void SetCalib()
        {
            try
            {
                // data to write
                string data = "21 02 20";

                // Write data
                WriteMemory("0x40 ", data);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Convert int in hexadecimal
        /// </summary>
        /// <param name="number">integer</param>
        /// <returns>Hexadecimal result</returns>
        public static string ConvertIntToHex(int number)
        {
            string hexNumber = string.Empty;

            try
            {
                // Uppercase hex padded to the 4 bytes the getters read, e.g. 255 becomes "000000FF".
                hexNumber = number.ToString("X8");
            }
            catch (Exception e) { }

            return hexNumber;
        }

        private string ReadShellStream()
        {
            string response = shellStream.Read();
            Console.WriteLine("============================> response : " + response);
            return response;
        }

        string strData = string.Empty;

        private void recvSSHData()
        {
            try
            {
                // Runs for the life of the process as a background thread; errors in one pass are
                // logged and the loop goes on after a 100 ms pause.
                while (true)
                {
                    try
                    {
                        // Reads only while RunCommand is not using the shell; readDataEvent is the
                        // only coordination between the two readers.
                        if (shellStream != null && shellStream.DataAvailable == true && readDataEvent)
                        {
                            strData = this.ReadShellStream();

                            // The box writes "SWITCH" on the shell when its select button is
                            // pressed; the output is forwarded to the handler as a button click.
                            if (strData.Contains(CLICK_SELECT_BUTTON_VALUE))
                            {
                                if (this.delegateClickSelectButton != null)
                                    this.delegateClickSelectButton();

                                // clear the shellStram not to liste the toothers SWITCH
                                ReadShellStream();
                            }


                            if (this.delegateUpdateMsgSSHConsole != null)
                                this.delegateUpdateMsgSSHConsole(strData);
                        }
                    }
                    catch (Exception e) { Console.WriteLine("ERROR - recvSSHData : " + e.Message); }

                    
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error : " + e.Message);
            }
        }


        private bool readDataEvent = true;
        private string stdOut = string.Empty;

        #region Sens : Remote Machine to Windows

        /// <summary>
        /// Get an image in the RAPsodyBox
        /// </summary>
        /// <param name="imagePathInRaps">RAPsodyBox image path</param>
        public void GetImageInRapsodyBox(string imagePathInRaps)
        {
            // replace the linux caractere
            imagePathInRaps = imagePathInRaps.Replace("\\ ", " ");

            // Get path file in .../wav/... to destination
            // Get Directory destination
            string pathResult = imagePathInRaps.Substring(imagePathInRaps.IndexOf("/wav")).Replace("/", @"\");

            // create rest of the path part
            string directoryDestination = GARRALIA.SharedClasses.Helpers.General.GetFolderInProject(AppDomain.CurrentDomain.BaseDirectory, "Resources") + pathResult.Replace(".wav", ".jpg");

            // Copy the picture in the local project
            CopyFileLinuxToWindows(imagePathInRaps.Replace(".wav", ".jpg"), directoryDestination);
        }

        public void CopyFileLinuxToWindows(string pathLinux, string pathWindows)
        {
            // A separate SFTP session per copy, to the same address used by the SSH connection.
            using (SftpClient client = new SftpClient(Utils.GetDeviceIPAdresse(DeviceFamilyType.Rapsody), Utils.GetDeviceUser(DeviceFamilyType.Rapsody), Utils.GetDevicePwd(DeviceFamilyType.Rapsody)))
            {
                client.Connect();

                // create file path
                string path = pathWindows.Substring(0, pathWindows.LastIndexOf(@"\"));
                Directory.Exists(path);

                // create the directory if not exist
                if (Directory.Exists(path) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(pathWindows.Substring(0, pathWindows.LastIndexOf(@"\")));
                    }
                    catch (Exception e) { }
                }

                // An existing file is overwritten from the start and cut to the new length.
                using (Stream localFile = File.Create(pathWindows))
                {
                    client.DownloadFile(pathLinux, localFile);
                }

                client.Disconnect();
            }
        }

        #endregion

        #region Sens : Windows to remote machine

        /// <summary>
        /// Copy a file in the RAPsodyBox
        /// </summary>
        /// <param name="pathLinux">destination path to copy</param>
        /// <param name="pathLocalFile">path File to copy</param>
        /// <returns>true if the transfer is success</returns>
        public bool CopyFileWindowsToLinux(string pathLinux, string pathLocalFile, string pathCopyFilePublic = "", string wavNameDirectory = "")
        {
            DateTime transferStart = DateTime.Now;

            bool fileTransferSuccess = false;
            // Shell-escaped spaces ("\ ") are turned back into plain spaces, because SFTP paths
            // are not passed through a shell.
            pathLinux = pathLinux.Replace("\r", string.Empty).Replace("\\ ", " ");
            FileInfo fileInfo = new FileInfo(pathLocalFile.Replace("\r", string.Empty));
            string fileNamePath = fileInfo.FullName;

            // get SSH connection information (volatile information)
            string user = Utils.GetDeviceUser(DeviceFamilyType.Rapsody);
            string pwd = Utils.GetDevicePwd(DeviceFamilyType.Rapsody);

            using (SftpClient client = new SftpClient(Utils.GetDeviceIPAdresse(DeviceFamilyType.Rapsody), user, pwd))
            {
                client.Connect();

                if (client.IsConnected)
                {
                    Console.WriteLine("Time : " + (DateTime.Now - transferStart).TotalMilliseconds);

                    // The file stream is opened only after the SFTP connection exists, and closed
                    // also when UploadFile throws.
                    using FileStream fs = new FileStream(pathLocalFile, FileMode.Open);
                    if (fs != null)
                    {
                        // send the file
                        client.UploadFile(fs, pathLinux + "/" + fileInfo.Name);

                        // Disconnetion
                        client.Disconnect();
                        client.Dispose();
                        fileTransferSuccess = true;

                        fs.Close();
                        Console.WriteLine("Time : " + (DateTime.Now - transferStart).TotalMilliseconds);
                    }
                }
            }

            // Media files are copied back down from the box into the local public tree. The remote
            // path must contain "/wav", which can be replaced by wavNameDirectory in the local
            // path.
            if (fileInfo.Name.Contains(".png") || fileInfo.Name.Contains(".jpg") || fileInfo.Name.Contains(".wav"))
            {
                // Get path file in .../wav/... to destination
                // Get Directory destination
                string pathResult = pathLinux.Substring(pathLinux.IndexOf("/wav")).TrimEnd('/').Replace("/", @"\") + @"\" + fileInfo.Name;

                if (wavNameDirectory != string.Empty)
                    pathResult = pathResult.Replace(@"\wav\", @"\" + wavNameDirectory + @"\");

                //copy the file in TALLALIN
                CopyFileLinuxToWindows(pathLinux + "/" + fileInfo.Name, pathCopyFilePublic + pathResult);
            }

            return fileTransferSuccess;
        }

        #endregion

        /// <summary>
        /// Get the update package version as a number
        /// </summary>
        private int GetNrVersion()
        {
            string version = GetVersion();
            Console.WriteLine();
            int nrVersion = 0;
            // The dotless version must fit in int, e.g. "1.2.3" gives 123. Anything unparsable
            // gives 0.
            int.TryParse(version, out nrVersion);
            return nrVersion;
        }

        /// <summary>
        /// Get GARRALIADeviceInfo
        /// </summary>
        /// <returns></returns>
        public GARRALIADeviceInfo GetGARRALIADeviceInfo(bool readFromSerialFile = true)
        {
            GARRALIADeviceInfo deviceInfo = new GARRALIADeviceInfo();

            try
            {

                if (readFromSerialFile)
                    this.ReadDataFromSerialFile();
                else
                    this.ReadData();


                // ReadData fills m_deviceInfo, so this is the same instance, not a copy; the new
                // object made above is dropped.
                deviceInfo = this.p_deviceInfo;
                deviceInfo.p_DeviceType = DeviceType.RAPsody;
                deviceInfo.p_UpdatePackageVersionNo = GetNrVersion();

                m_deviceInfo = deviceInfo;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }

            return deviceInfo;
        }

        /// <summary>
        /// Get pcb number and equipment number
        /// </summary>
        /// <param name="getUpdatePackageVersion">also read the update package version</param>
        /// <returns>The information of the device</returns>
        public GARRALIADeviceInfo GetEquipmentAndPcbInfo(bool getUpdatePackageVersion = false)
        {
            GARRALIADeviceInfo deviceInfo = new GARRALIADeviceInfo();
            deviceInfo.p_DeviceType = DeviceType.RAPsody;

            // get SSH connection information (volatile information)
            SshExec clientSSH = new SshExec(Utils.GetDeviceIPAdresse(DeviceFamilyType.Rapsody), Utils.GetDeviceUser(DeviceFamilyType.Rapsody), Utils.GetDevicePwd(DeviceFamilyType.Rapsody));
            List<string> listeEq = new List<string>();

            long equipmentNumber = 0;
            int pcbNumber = 0;
            string pcbSerialId = string.Empty;

            try
            {
                // recpetion information of command passed in parameter
                string stdout = string.Empty;
                string stderr = string.Empty;

                // connect to device
                clientSSH.Connect();

                //if connected
                if (clientSSH.Connected)
                { 
                    string information = string.Empty;                    

                    clientSSH.RunCommand("cat /home/pi/GARRALIA/serial", ref stdout, ref stderr);

                    // verify if the response is not empty
                    if (stdout != string.Empty)
                    {
                        // get equipement
                        information = stdout.Substring(0, 9);
                        Int64.TryParse(information, out equipmentNumber);

                        // get the PCBNo
                        information = stdout.Substring(10, 9);

                        // verify if the value is not serial ID
                        if (!information.Contains("0X"))
                        {
                            Int32.TryParse(information, out pcbNumber);
                        }

                        // get the serial ID
                        int indexOfPCBSerialID = stdout.IndexOf("0X");
                        if(indexOfPCBSerialID != -1)
                        {
                            pcbSerialId = stdout.Substring(indexOfPCBSerialID).Replace("\n", string.Empty);
                        }

                        // fill information in deviceInfo
                        if (equipmentNumber != 0)
                            deviceInfo.p_EquipmentNr = equipmentNumber;
                        if (pcbNumber != 0)
                            deviceInfo.p_PcbNr = pcbNumber;

                        if (pcbSerialId != string.Empty)
                            deviceInfo.p_PcbSerialId = pcbSerialId;

                        // get updatepackage number
                        if (getUpdatePackageVersion)
                            deviceInfo.p_UpdatePackageVersionNo = GetNrVersion();
                    }
                }
            }
            catch (Exception e) { }
            finally
            {
                // close the connection
                clientSSH.Close();
            }

            return deviceInfo;
        }
    }
}
