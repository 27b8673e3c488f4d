/*
 * Keeps settings and device data in XML files through a base class that owns one XmlDocument and
 * either a file path or, when the path is null, an in-memory XML string. Callers open the
 * document, then read or write. Each write changes the tree and at once saves the whole document
 * to the file or re-serializes it into the string. Opening a missing file builds a new document,
 * and a root with the old name is rewritten under the current one. XMLDeviceConnection stores
 * connection settings, and XMLDeviceInfo reads device data in two layouts.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using MelviVik.Business;
using GARRALIA.SharedClasses.Enums;

using SingletonLogger.Logger;

namespace MelviVik.XML
{
    public class XML
    {
        /// <summary>
        /// Default path inside the dynamic update folder. A null value switches the class to stream
        /// mode, where m_xmlStream is parsed on open and refreshed after every write.
        /// </summary>
        private string      m_configFileName = BusinessLogic.p_DynamicUpdateFolder + "\\" + "default.xml";
        private string      m_xmlStream = "";
        /// <summary>
        /// A document whose root has this name is rewritten on open with m_rootElement as its root.
        /// </summary>
        protected string    m_oldrootElement = "UltraWaveAnalysisConfiguration";
        /// <summary>
        /// Used as the root name for new documents and for rewriting old ones. It is also the XPath
        /// that WriteSubElement searches from the document node, so it must match the root of the
        /// loaded file.
        /// </summary>
        protected string    m_rootElement	= "GARRALIAUpdaterConfiguration";
        protected string    m_serialNr	= "1234567890";
        /// <summary>
        /// Becomes the Note element text in files created by XMLDeviceConnection.CreateNewXML; the
        /// base CreateNewXML does not use it.
        /// </summary>
        protected string    m_additionalNote = "Global configuration parameters";
        /// <summary>
        /// Shared by every read and write. XmlDocument.Load replaces its content, so each
        /// OpenDocument call discards unsaved in-memory changes and reloads from the source.
        /// </summary>
        protected XmlDocument m_xmlDoc = new XmlDocument();

        #region Constructors

        public XML()
        {
        }


        // Normal constructor
        public XML(string filename)
        {
            m_configFileName = filename;
            m_additionalNote = "XML Object created to read parameters.";
        }


        // Normal constructor
        public XML(string filename, string root)
        {
            m_configFileName = filename;
            m_rootElement = root;
        }

        
        // Constructor to read XML stream
        public XML(string filename, string root, string xmlStream)
        {
            // OpenDocument parses this stream only when m_configFileName is null, so stream mode
            // needs a null filename here.
            m_xmlStream = xmlStream;
            m_configFileName = filename;
            m_rootElement = root;
        }

        #endregion

        #region Basic functions


        /// <summary>
        /// module open
        /// </summary>
        public virtual void OpenDocument()
        {
            try
            {
                // A non-null path wins: the file is loaded and the stream field is ignored.
                if (m_configFileName != null)
                {
                    m_xmlDoc.Load(m_configFileName);
                    // First check if file has invalid header. If so, then reformat it to valid header
                    if (m_xmlDoc.DocumentElement.Name == m_oldrootElement)
                    {
                        // Create a new xml document
                        XmlDocument tempXmlDoc = new XmlDocument();
                        // The old root's inner XML is copied under a new root named m_rootElement,
                        // so attributes on the old root are not carried over. The rewritten file
                        // is saved and reloaded so m_xmlDoc reflects what is on disk.
                        XmlElement rootElement = tempXmlDoc.CreateElement(m_rootElement);
                        tempXmlDoc.AppendChild(rootElement);
                        rootElement.InnerXml = m_xmlDoc.DocumentElement.InnerXml;

                        tempXmlDoc.Save(m_configFileName);
                        m_xmlDoc.Load(m_configFileName);
                    }
                    Log.Instance.LogMsg("Opening XML config file " + m_configFileName, Log.Level.DEBUG);
                }
                else
                {
                    m_xmlDoc.LoadXml(m_xmlStream);
                    Log.Instance.LogMsg("Opening XML stream.", Log.Level.DEBUG);
                }

            }
            catch (DirectoryNotFoundException ex)
            {
                // A missing folder or file is not passed on to callers. A fresh document is built
                // through the virtual CreateNewXML, so a subclass override decides the initial
                // content.
                Log.Instance.LogMsg("XML config file " + m_configFileName + " not found, creating new file\n" + ex.Message, Log.Level.ERR);
                m_xmlDoc = new XmlDocument();
                CreateNewXML();
            }

            catch (FileNotFoundException)
            {
                Log.Instance.LogMsg("XML config file " + m_configFileName + " not found, creating new file", Log.Level.ERR);
                m_xmlDoc = new XmlDocument();
                CreateNewXML();
            }
			
            catch (Exception ex)
            {
                // Other failures, such as malformed XML or an empty stream in stream mode, are
                // only logged. The caller continues with whatever m_xmlDoc then holds.
                Log.Instance.LogMsg("Cannot open XML document.\n" + ex.Message, Log.Level.ERR);
            }
        }



        /// <summary>
        /// Read in element
        /// </summary>
        /// <params localization="name, xmlNode"></params>
        /// <returns one value></returns>
        private string ReadInElement(XmlNode xmlNode, string name)
        {
            // Scans only the direct children of xmlNode, and the last matching element wins. Null
            // means none was found. InnerXml is returned, so escaped text stays escaped: an
            // element whose text is a&b yields the string a&amp;b.
            string tempValue = null;

            try
            {
                foreach (XmlNode element in xmlNode)
                {
                    if ((element.NodeType == XmlNodeType.Element) && (element.LocalName.Equals(name)))
                    {
                        tempValue = (element.InnerXml);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadInElement: " + ex.Message, Log.Level.FLOW);
                // Failures are rethrown as a plain Exception carrying only the message, so callers
                // cannot catch them by their original type.
                throw new Exception(ex.Message);
            }

            return tempValue;
        }


        private Hashtable ReadSomeInElement(XmlNode xmlNode, string name)
        {
            // Each matching direct child becomes an entry keyed by its InnerXml, with its
            // InnerText as the value; for a plain-text child COM3, both are COM3. Hashtable.Add
            // throws on a duplicate key, so two matching children with the same content fail the
            // whole read.
            Hashtable tempHash = new Hashtable();

            try
            {
                foreach (XmlNode element in xmlNode)
                {
                    if ((element.NodeType == XmlNodeType.Element) && (element.LocalName.Equals(name)))
                    {
                        tempHash.Add((element.InnerXml), (element.InnerText));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadInElement: " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }

            return tempHash;
        }


        protected string ReadSubElement(string element, string name)
        {
            // Finds direct children of the root by local name, so a namespace prefix is ignored,
            // and reads name inside them. With several such sections the last one decides, even if
            // it lacks name and so gives null. With no document loaded, DocumentElement is null
            // and the loop throws.
            XmlElement rootNode = m_xmlDoc.DocumentElement;
            string tempValue = null;

            try
            {
                foreach (XmlNode el in rootNode)
                {
                    if (el.LocalName.Equals(element))
                    {
                        tempValue = ReadInElement(el, name);
                    }
                }
            }

            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadSubElement: " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }

            return tempValue;
        }

        protected Hashtable ReadSubElements(string element, string name)
        {
            XmlElement rootNode = m_xmlDoc.DocumentElement;
            // Stays null when no section named element exists. A section without matching children
            // gives an empty table, so callers can tell the two cases apart.
            Hashtable tempHash = null;

            try
            {
                foreach (XmlNode el in rootNode)
                {
                    if (el.LocalName.Equals(element))
                    {
                        tempHash = ReadSomeInElement(el, name);
                    }
                }
            }

            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadSubElement: " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }

            return tempHash;
        }

        protected string ReadElement(string element)
        {
            // Reads a direct child of the root by local name and returns its InnerXml. The last
            // match wins, and null means absent.
            XmlElement rootNode = m_xmlDoc.DocumentElement;
            string tempValue = null;

            try
            {
                foreach (XmlNode el in rootNode)
                {
                    if (el.LocalName.Equals(element))
                    {
                        tempValue = (el.InnerXml);
                    }
                }
            }

            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in ReadElement: " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }

            return tempValue;
        }


        private void WriteInElement(XmlNode xmlNode, string name, string value)
        {
            // Every direct child element named name gets the value, not only the first. Only when
            // none exists is a new element appended as the last child. Setting InnerXml parses the
            // value as markup, so text like a<b throws and must be passed as a&lt;b.
            bool changedVal = false;

            try
            {
                foreach (XmlNode element in xmlNode)
                {
                    if ((element.NodeType == XmlNodeType.Element) && (element.LocalName.Equals(name)))
                    {
                        element.InnerXml = value;
                        changedVal = true;
                    }
                }

                if (changedVal == false)
                {
                    XmlElement xmlElement = m_xmlDoc.CreateElement(name);
                    xmlElement.InnerXml = (value);
                    xmlNode.InsertAfter(xmlElement, xmlNode.LastChild);
                }

                // The whole document is persisted after each single write: saved over the file, or
                // in stream mode re-serialized into m_xmlStream through the virtual ToString.
                if (m_configFileName != null)
                {
                    m_xmlDoc.Save(m_configFileName);
                }
                else
                {
                    m_xmlStream = this.ToString();
                }
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in WriteInElement: " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }

        }


        protected void WriteSubElement(string elementName, string name, string value)
        {
            try
            {
                XmlElement rootNode = m_xmlDoc.DocumentElement;
                // The root is found by XPath from the document node using m_rootElement, so if the
                // loaded root has another name, rootelement is null and the next call throws.
                // elementName is also evaluated as XPath, so it should be a plain element name for
                // the create-if-missing step to match.
                XmlNode rootelement = m_xmlDoc.SelectSingleNode(m_rootElement);
                XmlNode node = rootelement.SelectSingleNode(elementName);
                if (node == null)
                {
                    XmlElement element = m_xmlDoc.CreateElement(elementName);
                    rootNode.InsertAfter(element, rootNode.LastChild);
                }

                // Looked up again because the section created above was not assigned to node.
                node = rootelement.SelectSingleNode(elementName);
                WriteInElement(node, name, value);
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in WriteSubElement: " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }
        }

        protected void WriteElement(string elementName, string value)
        {
            try
            {
                XmlElement rootNode = m_xmlDoc.DocumentElement;
                // Searched relative to the actual root, whatever its name, unlike WriteSubElement.
                // Only the first match changes, and the value replaces its whole content as parsed
                // markup.
                XmlNode node = rootNode.SelectSingleNode(elementName);
                if (node == null)
                {
                    XmlElement element = m_xmlDoc.CreateElement(elementName);
                    rootNode.InsertAfter(element, rootNode.LastChild);
                    node = element;
                }

                node.InnerXml = (value);
                if (m_configFileName != null)
                {
                    m_xmlDoc.Save(m_configFileName);
                }
                else
                {
                    m_xmlStream = this.ToString();
                }

            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in WriteSubElement: " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }
        }



        /// <summary>
        /// create new xml file with header
        /// </summary>
        protected virtual void CreateNewXML()
        {
            string tempText = "new XML header: ";
            try
            {
                XmlDeclaration xmldecl;
                // XmlDocument accepts the declaration only as the first node, so it is appended
                // before the root. This assumes the document is still empty.
                xmldecl = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                m_xmlDoc.AppendChild(xmldecl);

                XmlElement element = m_xmlDoc.CreateElement(m_rootElement);
                m_xmlDoc.AppendChild(element);

                if (m_configFileName != null)
                {
                    // If config directory does not exist, create it for you
                    if (Directory.Exists(m_configFileName) == false)
                    {
                        // CreateDirectory also creates any missing parent folders and does nothing
                        // when the folder already exists, so the save below has a place to write.
                        Directory.CreateDirectory(Path.GetDirectoryName(m_configFileName));
                    }

                    m_xmlDoc.Save(m_configFileName);
                }
                else
                {
                    m_xmlStream = this.ToString();
                }

            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in CreateNewXML (" + tempText + "): " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }

            // Reached only after a successful creation. tempText is just the fixed prefix here,
            // since this version adds no Time or Note.
            Log.Instance.LogMsg( tempText, Log.Level.ERR);
        }

        #endregion

        #region Get/Set Functions

        public string p_FileName
        {
            get { return m_configFileName; }
            set { m_configFileName = value; }
        }

        public string p_XMLStream
        {
            get { return m_xmlStream; }
            set { m_xmlStream = value; }
        }
        #endregion

        #region Virtual methods

        public override string ToString()
        {
            // Serializes the whole document, declaration included, without indentation. Stream
            // mode stores this text after each write.
            StringWriter strW = new StringWriter();
            XmlTextWriter xmlW = new XmlTextWriter(strW);
            m_xmlDoc.WriteTo(xmlW);
            return strW.ToString();
        }
        #endregion
    }

    //*********************************************************************
    //   XMLDeviceConnection class
    //*********************************************************************
    internal class XMLDeviceConnection : XML
    {
        /// <summary>
        /// Public, static and settable. The default constructor reads it when it runs, so a change
        /// affects only objects created afterwards.
        /// </summary>
        public static string m_FileName = BusinessLogic.p_DynamicUpdateFolder + "\\" + "deviceConnection.xml";

        /// <summary>
        /// Device connection element
        /// </summary>
        private string m_devConElement = "DeviceConnections";

        // Device versions element
        private string m_devConTALLALIN_ipAddress = "GARRALIA270IP";
        private string m_devConGARRALIA170_ComPort = "GARRALIA170ComPort";

        #region Constructors

        // Default constructor
        public XMLDeviceConnection()
            : base(m_FileName)
        {
            m_additionalNote = "Device connectivity parameter file";
        }

        // Normal constructor
        public XMLDeviceConnection(string filename)
            : base(filename)
        {
            m_additionalNote = "Device connectivity parameter file";
        }

        #endregion

        #region Load and Store functions

        // GARRALIA270IP
        public bool LoadGARRALIA270IP(ref string ip)
        {
            try
            {
                // Reloads from disk on every call and creates the file if it is missing. A true
                // result only means no exception occurred; ip becomes null when the
                // DeviceConnections section or the value is absent.
                this.OpenDocument();
                ip = this.ReadSubElement(m_devConElement, m_devConTALLALIN_ipAddress);
                Log.Instance.LogMsg("Reading TALLALIN IP address: " + ip, Log.Level.DEBUG);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading TALLALIN IP address: " + ex.Message, Log.Level.FLOW);
            }

            return false;
        }

        public void StoreGARRALIA270IP(string ip)
        {
            try
            {
                // Opening first discards unsaved state and ensures the file exists;
                // WriteSubElement then saves at once. Failures are only logged, so the caller is
                // not told that the value was not stored.
                this.OpenDocument();
                this.WriteSubElement(m_devConElement, m_devConTALLALIN_ipAddress, ip);
                Log.Instance.LogMsg("Writing TALLALIN IP address: " + ip, Log.Level.DEBUG);

            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error writing TALLALIN IP address: " + ex.Message, Log.Level.FLOW);
            }
        }

        // GARRALIA 170

        // Read GARRALIA170 USB Comport
        public bool LoadGARRALIA170ComPort(ref string comPort)
        {
            try
            {
                // Same contract as LoadGARRALIA270IP: null when absent, and false only after an
                // exception.
                this.OpenDocument();
                comPort = this.ReadSubElement(m_devConElement, m_devConGARRALIA170_ComPort);
                Log.Instance.LogMsg("Reading GARRALIA170 Com port: " + comPort, Log.Level.DEBUG);
                return true;
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error reading GARRALIA170 Com port: " + ex.Message, Log.Level.FLOW);
            }

            return false;
        }


        // Store GARRALIA170 USB Comport
        public void StoreGARRALIA170ComPort(string comPort)
        {
            try
            {
                // Same flow as StoreGARRALIA270IP, under another element name in the same section.
                this.OpenDocument();
                this.WriteSubElement(m_devConElement, m_devConGARRALIA170_ComPort, comPort);
                Log.Instance.LogMsg("Writing GARRALIA170 Com port: " + comPort, Log.Level.DEBUG);

            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error writing GARRALIA170 Com port: " + ex.Message, Log.Level.FLOW);
            }
        }
        #endregion

        // Override create new xml with data storage
        protected override void CreateNewXML()
        {
            // Unlike the base version, the root element gets Time and Note children.
            XmlElement element;
            string tempText = "new XML header: ";
            try
            {
                XmlDeclaration xmldecl;
                xmldecl = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                m_xmlDoc.AppendChild(xmldecl);

                element = m_xmlDoc.CreateElement(m_rootElement);

                XmlElement timeNode = m_xmlDoc.CreateElement("Time");
                // DateTime.Now.ToString uses the thread's current culture, so the format of the
                // Time text depends on it.
                timeNode.InnerText = DateTime.Now.ToString();
                element.InsertAfter(timeNode, element.LastChild);
                tempText += "Time " + timeNode.InnerText;

                XmlElement additionalNode = m_xmlDoc.CreateElement("Note");
                additionalNode.InnerText = m_additionalNote;
                element.InsertAfter(additionalNode, element.LastChild);
                tempText += "Note " + additionalNode.InnerText;

                // The root is attached only after its children are filled, keeping the declaration
                // as the first node.
                m_xmlDoc.AppendChild(element);

                element = m_xmlDoc.DocumentElement;

                // If config directory does not exist, create it for you
                if (Directory.Exists(this.p_FileName) == false)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.p_FileName));
                }

                m_xmlDoc.Save(this.p_FileName);

            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Error in CreateNewXML (" + tempText + "): " + ex.Message, Log.Level.FLOW);
                throw new Exception(ex.Message);
            }

            Log.Instance.LogMsg(tempText, Log.Level.ERR);
        }
	}

    //*********************************************************************
    //   XMLDeviceInfo class
    //*********************************************************************
    internal class XMLDeviceInfo : XML
    {
        private static string m_MyDocFolder = Helpers.General.GetAllUsersPublicFolder();

        // Device version variables
        private string m_infoVersion = null;
        private string m_firmwareVersion = null;
        private string m_kernelVersion = null;
        private string m_fpgaVersion = null;
        private string m_ubootVersion = null;
        private string m_webserviceVersion = null;
        private string m_PCBSerialId = null;
        private string m_PCBNr = null;
        private string m_eqNr = null;
        private string m_bleVersion = null;
        private string m_PCBIssue = null;
        private string m_processId = null;

        // Device information element
        // Device element name
        private GARRALIA.SharedClasses.Enums.SoftwareCode m_softwareCode;
        /// <summary>
        /// Element names looked up under /Device/Information in the attribute layout, and as direct
        /// children of the root in the flat layout.
        /// </summary>
        private string m_infoVersionTag = "InfoVersion";
        private string m_firmwareVersionTag = "FirmwareVersion";
        private string m_kernelVersionTag = "KernelVersion";
        private string m_fpgaVersionTag = "FpgaVersion";
        private string m_ubootVersionTag = "UBootVersion";
        private string m_PCBSerialIdTag = "SerialNr";
        private string m_PCBIssueTag = "PcbIssue";
        /// <summary>
        /// Used only by the flat-layout fallback.
        /// </summary>
        private string m_processIdTag = "ProcesID";
        private string m_PCBNrTag = "PcbNr";
        private string m_eqNrTag = "EqNr";
        private string m_bleVersionTag = "BluetoothVersion";

        #region Constructors

        // Normal constructor
        public XMLDeviceInfo()
            : base(BusinessLogic.p_DynamicUpdateFolder + "\\" + "device.xml", "DeviceInformation")
        {
        }

        // Constructor for webservice
        public XMLDeviceInfo(string filename)
            : base(filename, "DeviceInformation")
        {
            // Only this constructor sets the code explicitly; the parameterless one leaves
            // m_softwareCode at the enum's zero value.
            m_softwareCode = SoftwareCode.Undefined;
        }

        #endregion

        public override void OpenDocument()
        {
            try
            {
                // Unlike the base version, a missing file is never created and no old root is
                // rewritten. A missing file or folder is rethrown as a plain Exception, and other
                // load errors such as malformed XML propagate unchanged. p_FileName is always
                // loaded, with no stream mode.
                m_xmlDoc.Load(p_FileName);
                Log.Instance.LogMsg("Opening XML config file " + p_FileName, Log.Level.DEBUG);
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.Instance.LogMsg("XML config file " + p_FileName + " not found", Log.Level.FLOW);
                throw new Exception(ex.Message);
            }
            catch (FileNotFoundException ex)
            {
                Log.Instance.LogMsg("XML config file " + p_FileName + " not found", Log.Level.FLOW);
                throw new Exception(ex.Message);
            }
        }


        #region Load and Store functions


        /// <summary>
        /// Load device info
        /// </summary>
        public void LoadDeviceInfo()
        {
            try
            {
                // Each value is first looked up under /Device/Information as an element with a
                // Value attribute, for example FirmwareVersion with Value 2.1. Otherwise it falls
                // back to the InnerXml of a same-named direct child of the root, whatever that
                // root is called.
                this.OpenDocument();
                // Read serial to default values
                XmlNode node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_infoVersionTag);
                if (node != null)
                {
                    // A matching node without a Value attribute makes the indexer return null, and
                    // the Value access then throws. The catch below stops the load, so this field
                    // and every later one keep their previous values.
                    this.p_infoVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_infoVersion = this.ReadElement(m_infoVersionTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_firmwareVersionTag);
                if (node != null)
                {
                    this.p_firmwareVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_firmwareVersion = this.ReadElement(m_firmwareVersionTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_kernelVersionTag);
                if (node != null)
                {
                    this.p_kernelVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_kernelVersion = this.ReadElement(m_kernelVersionTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_fpgaVersionTag);
                if (node != null)
                {
                    this.p_fpgaVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_fpgaVersion = this.ReadElement(m_fpgaVersionTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_ubootVersionTag);
                if (node != null)
                {
                    this.p_ubootVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_ubootVersion = this.ReadElement(m_ubootVersionTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_PCBSerialIdTag);
                if (node != null)
                {
                    this.p_PCBSerialId = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_PCBSerialId = this.ReadElement(m_PCBSerialIdTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_PCBIssueTag);
                if (node != null)
                {
                    this.p_PCBIssue = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_PCBIssue = this.ReadElement(m_PCBIssueTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_PCBNrTag);
                if (node != null)
                {
                    this.p_PCBNr = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_PCBNr = this.ReadElement(m_PCBNrTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_eqNrTag);
                if (node != null)
                {
                    this.p_eqNr = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_eqNr = this.ReadElement(m_eqNrTag);
                }

                node = m_xmlDoc.SelectSingleNode("/Device/Information/" + m_bleVersionTag);
                if (node != null)
                {
                    this.p_bleVersion = node.Attributes["Value"].Value;
                }
                else
                {
                    this.p_bleVersion = ReadElement(m_bleVersionTag);
                }

                // The process id comes from the process_id attribute of the App element named
                // garralia280, not from /Device/Information.
                node = m_xmlDoc.SelectSingleNode("/Device/Apps/App[@name='garralia280']");
                if (node != null)
                {
                    this.p_processId = node.Attributes["process_id"].Value;
                }
                else
                {
                    this.p_processId = this.ReadElement(m_processIdTag);
                }

            }
            catch (Exception ex)
            {
                // Nothing reaches the caller, including a missing file reported by OpenDocument.
                // Fields not read keep earlier values, which are null on a fresh object.
                Log.Instance.LogMsg("Error reading device info XML: " + ex.Message, Log.Level.FLOW);
            }

            // Logged even after a failure, using the field summary from the ToString override.
            Log.Instance.LogMsg("Loading: " + this.ToString(), Log.Level.DEBUG);
        }

        #endregion

        /// <summary>
        /// Replaces the base serialization, so for this class ToString returns a one-line field
        /// summary rather than XML. p_bleVersion and p_webserviceVersion are not included.
        /// </summary>
        public override string ToString()
        {
            return "XMLDeviceInfo " +
                    "infoVersion " + this.p_infoVersion +
                    ", firmwareVersion " + this.p_firmwareVersion +
                    ", kernelVersion " + this.p_kernelVersion +
                    ", fpgaVersion " + this.p_fpgaVersion +
                    ", ubootVersion " + this.p_ubootVersion +
                    ", PCBSerialId " + this.p_PCBSerialId +
                    ", PCBNr " + this.p_PCBNr +
                    ", eqNr " + this.p_eqNr +
                    ", PCBIssue " + this.p_PCBIssue +
                    ", procesId " + this.p_processId;
        }

        #region Properties

        public string p_infoVersion
        {
            get { return m_infoVersion; }
            set { m_infoVersion = value; }
        }

        public string p_firmwareVersion
        {
            get { return m_firmwareVersion; }
            set { m_firmwareVersion = value; }
        }

        public string p_kernelVersion
        {
            get { return m_kernelVersion; }
            set { m_kernelVersion = value; }
        }


        public string p_fpgaVersion
        {
            get { return m_fpgaVersion; }
            set { m_fpgaVersion = value; }
        }


        public string p_ubootVersion
        {
            get { return m_ubootVersion; }
            set { m_ubootVersion = value; }
        }


        /// <summary>
        /// LoadDeviceInfo never sets this value; it changes only through this setter.
        /// </summary>
        public string p_webserviceVersion
        {
            get { return m_webserviceVersion; }
            set { m_webserviceVersion = value; }
        }


        public string p_PCBSerialId
        {
            get { return m_PCBSerialId; }
            set { m_PCBSerialId = value; }
        }

        public string p_PCBNr
        {
            get { return m_PCBNr; }
            set { m_PCBNr = value; }
        }

        public string p_eqNr
        {
            get { return m_eqNr; }
            set { m_eqNr = value; }
        }

        public string p_PCBIssue
        {
            get { return m_PCBIssue; }
            set { m_PCBIssue = value; }
        }

        public string p_processId
        {
            get { return m_processId; }
            set { m_processId = value; }
        }

        public string p_bleVersion
        {
            get { return m_bleVersion; }
            set { m_bleVersion = value; }
        }

        /// <summary>
        /// Not read from the file; it is set by the filename constructor or through this setter.
        /// </summary>
        public GARRALIA.SharedClasses.Enums.SoftwareCode softwareCode
        {
            get { return m_softwareCode; }
            set { m_softwareCode = value; }
        }
        
        #endregion
    }
}
