/*
 * Reads and writes licence fields in an XML file, by default license.xml in the dynamic update
 * folder, through the XML base class. OpenDocument loads the file and renames an old root element
 * to the current one by rewriting the file. It creates a fresh document when the file or folder is
 * missing. The Load and Store methods copy values between a LicenseInfo and child elements under
 * two sections: the update licence and the main licence. Errors during reading or writing are
 * logged and swallowed.
 */
using SingletonLogger.Logger;
using System;
using System.Xml;
using System.IO;
using MelviVik.License;
using MelviVik.Business;

namespace MelviVik.XML
{
    /// <summary>
    /// derived from XML
    /// Creates an xml document with licences and methods to store licence info
    /// </summary>
    class XMLLicenseInfo : XML
    {
        //XML root node element names
        string m_licenseElement = "LicenseParameters";
        /// <summary>
        /// Section for the update licence number, kept apart from the main licence fields.
        /// </summary>
        string m_licenseUpdateElement = "UpdateLicenseParameters";
        //XML second level node element names
        string m_licenseSerialNr = "Serial";
        /// <summary>
        /// Element names under the main licence section; the Load and Store methods pass them with
        /// the section name to the base class helpers.
        /// </summary>
        string m_licenseHwCode = "HardwareCode";
        string m_licenseUpdateLicenseNr = "UpdateLicense";
        string m_licenseUsername = "Username";
        string m_licenseCompanyName = "Company";

        /// <summary>
        /// The default location is license.xml inside the dynamic update folder, joined with a
        /// backslash.
        /// </summary>
        public XMLLicenseInfo()
            : base(BusinessLogic.p_DynamicUpdateFolder + @"\license.xml")
        {
            m_additionalNote = "Licence information";
        }

        /// <summary>
        /// Lets a caller point the same licence logic at another file path.
        /// </summary>
        public XMLLicenseInfo(string fullFileName)
            : base(fullFileName)
        {
            m_additionalNote = "Licence information";
        }

        // redeclare these methods to be more specific to XMLLicenceInfo
        #region overridden methods

        public override void OpenDocument()
        {
            try
            {
                // A missing file or directory is handled by the catch blocks below; any other load
                // error, such as malformed XML, propagates to the caller.
                m_xmlDoc.Load(p_FileName);

                // support for legacy version: if root element name equals the oldroot, save the file with new root name.
                if (m_xmlDoc.DocumentElement.Name == m_oldrootElement)
                {
                    // Builds a new document whose root has the current name and carries the old
                    // root's inner XML. It is saved over the file and reloaded, so later reads see
                    // the new root.
                    XmlDocument newRoot = new XmlDocument();
                    XmlElement elem = newRoot.CreateElement(m_rootElement);
                    newRoot.AppendChild(elem);
                    elem.InnerXml = m_xmlDoc.DocumentElement.InnerXml;
                    newRoot.Save(p_FileName);
                    m_xmlDoc.Load(p_FileName);
                }

                Log.Instance.LogMsg("Opening XML file " + p_FileName, Log.Level.info);
            }
            catch (DirectoryNotFoundException ee)
            {
                Log.Instance.LogMsg("XML file " + p_FileName + " not found", Log.Level.warning);

                try
                {
                    // A missing folder is treated like a missing file and a fresh document is
                    // written.
                    CreateNewDocument();
                }
                catch
                {
                    // If creating the file also fails, the caller gets the original not-found
                    // message, not the creation error.
                    throw new Exception(ee.Message);
                }
            }
            catch (FileNotFoundException ee)
            {
                Log.Instance.LogMsg("XML file " + p_FileName + " not found", Log.Level.warning);

                try
                {
                    CreateNewDocument();
                }
                catch
                {
                    throw new Exception(ee.Message);
                }
            }
        }

        /// <summary>
        /// Discards any loaded content and writes a new file holding only the header elements.
        /// </summary>
        public void CreateNewDocument()
        {
            Log.Instance.LogMsg("Creating new XML file " + p_FileName, Log.Level.warning);

            m_xmlDoc = new XmlDocument();
            CreateNewXML();
        }

        #endregion


        #region Load and store code

        // Load update licence object from xml
        public void LoadUpdateLicenceParameters(ref LicenseInfo li)
        {
            // Only the update licence number is read here; the main licence fields are left
            // untouched.
            try
            {
                // load update license from file
                li.p_UpdateLicenseNr = ReadSubElement(m_licenseUpdateElement, m_licenseUpdateLicenseNr);
            }

            catch (Exception ee)
            {
                // A failed read leaves the licence object's field as it was and is only logged.
                Log.Instance.LogMsg("Error reading update license parameters: " + ee.Message, Log.Level.error);
            }

            Log.Instance.LogMsg("Reading: " + ToString(), Log.Level.info);
        }

        // Load licence object from xml
        public void LoadLicenceParameters(ref LicenseInfo li)
        {
            // Fields are read in order Company, Username, HardwareCode, Serial; if one read
            // throws, the fields before it keep their new values and the rest keep their old ones.
            try
            {
                // load Company name from file
                li.p_Company = ReadSubElement(m_licenseElement, m_licenseCompanyName);

                // load Username from file
                li.p_Username = ReadSubElement(m_licenseElement, m_licenseUsername);

                // load hardware code from file
                li.p_HardwareCode = ReadSubElement(m_licenseElement, m_licenseHwCode);

                // load license number from file
                li.p_SerialNr = ReadSubElement(m_licenseElement, m_licenseSerialNr);

            }
            catch (Exception ee)
            {
                Log.Instance.LogMsg("Error reading license parameters: " + ee.Message, Log.Level.error);
            }

            // ToString lists the element names held in fields, not values read from the file.
            Log.Instance.LogMsg("Reading: " + ToString(), Log.Level.info);
        }

        // Save update licence object to xml
        public void StoreUpdateLicenceParameters(LicenseInfo li)
        {
            try
            {

                // Writes only the update licence number, leaving the main licence section as it
                // is.
                WriteSubElement(m_licenseUpdateElement, m_licenseUpdateLicenseNr, li.p_UpdateLicenseNr);
            }
            catch (Exception ee)
            {
                Log.Instance.LogMsg("Error writing update license parameters: " + ee.Message, Log.Level.error);
            }

            Log.Instance.LogMsg("Writing: " + ToString(), Log.Level.info);
        }

        // Save licence object to xml
        public void StoreLicenceParameters(LicenseInfo li)
        {
            try
            {
                // Written in order Serial, HardwareCode, Username, Company; a failure part-way
                // leaves the earlier elements already written.
                WriteSubElement(m_licenseElement, m_licenseSerialNr, li.p_SerialNr);
                WriteSubElement(m_licenseElement, m_licenseHwCode, li.p_HardwareCode);
                WriteSubElement(m_licenseElement, m_licenseUsername, li.p_Username);
                WriteSubElement(m_licenseElement, m_licenseCompanyName, li.p_Company);
            }
            catch (Exception ee)
            {
                Log.Instance.LogMsg("Error writing license parameters: " + ee.Message, Log.Level.error);
            }
            Log.Instance.LogMsg("Writing: " + ToString(), Log.Level.info);
        }



        #endregion

        #region handling XML file

        // Create new XML
        protected override void CreateNewXML()
        {
            // Grows as each header element is added, so an error log shows how far creation got.
            string msg = "new XML header: ";
            try
            {
                // create XML declaration
                XmlDeclaration dec = m_xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                m_xmlDoc.AppendChild(dec);

                // Uses the base class's current root name, so new files never need the legacy
                // rename in OpenDocument.
                XmlElement root = m_xmlDoc.CreateElement(m_rootElement);

                // Create Time
                XmlElement attr = m_xmlDoc.CreateElement("Time");
                // Local time in the current culture's default format.
                attr.InnerText = DateTime.Now.ToString();
                // On the empty root LastChild is null, so Time goes first; Note is then inserted
                // after it, giving the order Time, Note.
                root.InsertAfter(attr, root.LastChild);
                msg = msg + "Time" + " " + attr.InnerText;

                // Create Note
                attr = m_xmlDoc.CreateElement("Note");
                attr.InnerText = m_additionalNote;
                root.InsertAfter(attr, root.LastChild);
                msg = msg + "Note" + " " + attr.InnerText;

                // add root element to document
                m_xmlDoc.AppendChild(root);
                // Re-reads the root from the document after appending it.
                root = m_xmlDoc.DocumentElement;

                //create the directory if it does not exist
                if (!Directory.Exists(p_FileName))
                { Directory.CreateDirectory(Path.GetDirectoryName(p_FileName)); }

                // Save new XML
                m_xmlDoc.Save(p_FileName);
            }
            catch (Exception ee)
            {
                Log.Instance.LogMsg("Error in CreateNewXML (" + msg + "): " + ee.Message, Log.Level.error);

                // Rethrows only the message, so the original exception type and stack trace are
                // not passed on.
                throw new Exception(ee.Message);
            }

            // Logged at warning level because it follows a missing or replaced licence file.
            Log.Instance.LogMsg(msg, Log.Level.warning);

        }
        #endregion

        // Print out this object
        public override string ToString()
        {
            // Built only from the element-name fields, so the text is the same whatever the file
            // contains.
            return ("XMLAppConfig: " + "UpdateLicenceNr " + m_licenseUpdateLicenseNr + ", " +
                "SerialNr " + m_licenseSerialNr + ", " +
                "HardwareCode " + m_licenseHwCode + ", " +
                "Username " + m_licenseUsername + ", " +
                "Company " + m_licenseCompanyName);
        }
    }
}
