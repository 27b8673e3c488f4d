/*
 * Decides whether a valid update licence is present and publishes the outcome and licence details
 * through static fields, so every instance sees the latest check's result. CheckForValidLicence
 * loads the licence file through XMLLicenseInfo and compares its hardware code with one
 * regenerated by LicenseEncrypt. It then verifies the update licence number; most constructors run
 * that check immediately. The path constructor changes the shared file name for all later checks,
 * while LoadUserInfo and LoadUserLicenceString always use XMLLicenseInfo's default constructor.
 */
using System;
using SingletonLogger.Logger;
using MelviVik.XML;
using MelviVik.Business;
using GARRALIA.SharedClasses.Enums;

namespace MelviVik.License
{
    public class LicenseLogic
    {
        //Variables
        static private string m_fullFileName = string.Empty;
        static private bool m_updateLicence = false;
        /// <summary>
        /// Set as soon as the serial parses, even when the hardware code later fails to match.
        /// </summary>
        static private int m_serial;
        static private string m_serialNumber;
        static private Int64 m_updateLicenceNumber;
        static private string m_Username;
        static private string m_Company;
        /// <summary>
        /// m_HardwareCode, m_Username and m_Company are assigned only on a hardware code match and
        /// are never cleared, so a failed check leaves values from an earlier call in place.
        /// </summary>
        static private string m_HardwareCode;


        /// <summary>
        /// Falls back to license.xml in BusinessLogic.p_DynamicUpdateFolder while no path has been
        /// passed to the path constructor.
        /// </summary>
        public string p_fullFileName
        {
            get {
                if (m_fullFileName != string.Empty)
                    return m_fullFileName;
                else
                    return BusinessLogic.p_DynamicUpdateFolder + "\\license.xml"; 
            }
        }

        static public bool p_UpdateLicence
        {
            get { return m_updateLicence; }
            set { m_updateLicence = value; }
        }

        static public int p_Serial
        {
            get { return m_serial; }
        }

        static public string p_SerialNumber
        {
            get { return m_serialNumber; }
        }

        static public Int64 p_UpdateLicenceNumber
        {
            get { return m_updateLicenceNumber; }
        }

        static public string p_HardwareCode
        {
            get { return m_HardwareCode; }
        }

        static public string p_Username
        {
            get { return m_Username; }
        }

        static public string p_Company
        {
            get { return m_Company; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseLogic()
        {
            this.CheckForValidLicence();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="checkLicence">Checks the licence when true.</param>
        public LicenseLogic(bool checkLicence)
        {
            if (checkLicence)
                this.CheckForValidLicence();
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fullFileName">Full path of the licence file.</param>
        /// <param name="softwareCode">Software the licence is checked for.</param>
        public LicenseLogic(string fullFileName, SoftwareCode softwareCode = SoftwareCode.Framework_Updater)
        {
            // Static, so this path also applies to checks started later through the other
            // constructors.
            m_fullFileName = fullFileName;
            this.CheckForValidLicence(softwareCode);
        }


        /// <summary>
        /// Retuns the license active status.
        /// </summary>
        public bool CheckActiveLicence()
        {
            return m_updateLicence;
        }


        /// <summary>
        /// Checks the licence information for a valid update licence.
        /// </summary>
        public bool CheckForValidLicence(SoftwareCode softcode = SoftwareCode.Framework_Updater)
        {
            // Reset first, so an early return or an exception leaves the result false with licence
            // number 0.
            m_updateLicence = false;
            m_updateLicenceNumber = 0;

            try
            {
                int serial = 0, hardwarecode = 0, GeneratedHWC = 0;
                Int64 updatelicence;

                LicenseEncrypt licEncrypt = new LicenseEncrypt();
                LicenseInfo licInfo = new LicenseInfo();
                XMLLicenseInfo xmlLicInfo;

                if (m_fullFileName != string.Empty)
                    xmlLicInfo = new XMLLicenseInfo(m_fullFileName);
                else
                    xmlLicInfo = new XMLLicenseInfo();

                xmlLicInfo.OpenDocument();

                xmlLicInfo.LoadLicenceParameters(ref licInfo);

                // Up to nine digits keeps Convert.ToInt32 in range, since the largest is
                // 999999999; this early return also skips the final log.
                if ((licInfo.p_HardwareCode.Length < 6 || licInfo.p_HardwareCode.Length > 9) || (licInfo.p_SerialNr.Length < 6 || licInfo.p_SerialNr.Length > 9))
                    return false;

                serial = Convert.ToInt32(licInfo.p_SerialNr);
                m_serial = serial;
                m_serialNumber = serial.ToString();
                hardwarecode = Convert.ToInt32(licInfo.p_HardwareCode);

                //Generating Hardware Code
                LicenseEncrypt licencecode = new LicenseEncrypt();
                licencecode.GenerateHardwareCode(out GeneratedHWC);
                // On a mismatch the method ends with false and leaves the hardware code, user name
                // and company untouched.
                if (GeneratedHWC == hardwarecode)
                {
                    m_HardwareCode = hardwarecode.ToString();
                    // Errors while loading or verifying the update licence are swallowed, so user
                    // name and company are still taken.
                    try
                    {
                        xmlLicInfo.LoadUpdateLicenceParameters(ref licInfo);
                        // An unparsable number leaves updatelicence at 0, which is then verified
                        // like any other value.
                        Int64.TryParse(licInfo.p_UpdateLicenseNr, out updatelicence);

                        // Any other software code leaves m_updateLicence false.
                        if (softcode == SoftwareCode.Framework_Updater)
                            m_updateLicence = licEncrypt.VerifyUpdateLicenceCode(serial, hardwarecode, updatelicence);

                        if (m_updateLicence)
                            m_updateLicenceNumber = updatelicence;
                    }
                    catch (Exception)
                    { }

                    m_Username = licInfo.p_Username;
                    m_Company = licInfo.p_Company;
                }
            }
            catch (Exception ex)
            {
                // Conversion, WMI or file errors before this point end here with the result still
                // false.
                Log.Instance.LogMsg("Error during license check: " + ex.Message, Log.Level.ERROR);
                Log.Instance.LogMsg("Unknown license", Log.Level.INFO);
            }

            if (m_updateLicence)
                Log.Instance.LogMsg("Update license", Log.Level.INFO);

            return m_updateLicence;
        }

        /// <summary>
        /// Loads the user information from the configured SERIAL-INFO-FILE.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="company"></param>
        public void LoadUserInfo(ref string username, ref string company)
        {
            // Has no try block, so errors while opening or reading the file reach the caller.
            XMLLicenseInfo xmlLicInfo = new XMLLicenseInfo();
            LicenseInfo licInfo = new LicenseInfo();

            xmlLicInfo.OpenDocument();

            xmlLicInfo.LoadLicenceParameters(ref licInfo);

            username = licInfo.p_Username;
            company = licInfo.p_Company;
        }

        /// <summary>
        /// Returns the company or, if that is empty, the user name from the configured SERIAL-INFO-FILE.
        /// </summary>
        public string LoadUserLicenceString()
        {
            string userLicString = string.Empty; 

            try
            {
                XMLLicenseInfo xmlLicInfo = new XMLLicenseInfo();
                LicenseInfo licInfo = new LicenseInfo();

                xmlLicInfo.OpenDocument();

                xmlLicInfo.LoadLicenceParameters(ref licInfo);

                // Company takes precedence over user name; if both are empty the empty
                // userLicString is returned, and a null value throws and is logged as a warning.
                if (licInfo.p_Company.Length > 0)
                    return licInfo.p_Company;
                else if (licInfo.p_Username.Length > 0)
                    return licInfo.p_Username;
            }
            catch (Exception ex)
            {
                Log.Instance.LogMsg("Could not load user licence information: " + ex.Message, Log.Level.WARN);
            }

            return userLicString;
        }
    }
}
