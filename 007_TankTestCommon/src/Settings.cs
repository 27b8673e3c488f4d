using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Threading;
using System.Globalization;

namespace TankTest.Common
{
    /// <summary>
    /// Static holder of paths, formats and limits. Static fields initialize in textual order at
    /// first use, so a field built from another must be declared below it.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// copied from device program
        /// </summary>
        /// <returns></returns>
        public static int GetAppVersion()
        {
            var appVer = new StringBuilder();
            Version assyVer = Assembly.GetEntryAssembly().GetName().Version;
            appVer.Append(assyVer.Major.ToString());
            appVer.Append(assyVer.Minor.ToString().PadLeft(2, '0'));
            appVer.Append(assyVer.Build.ToString().PadLeft(4, '0'));
            appVer.Append(assyVer.Revision.ToString().PadLeft(2, '0'));
            return Convert.ToInt32(appVer.ToString());
        }

        /// <summary>
        /// En-US hardcoded: do NOT change or different cultures will break!
        /// User configured culture used for UI elements (labels, etc)
        /// </summary>
        /// <param name="configuredCulture"></param>
        public static void InitCultureInfo(string configuredCulture)
        {
            // Formatting always runs as en-US, so decimal points and dates read and write the same
            // on every PC. Only the UI culture follows the configured name. This affects only the
            // calling thread. An unknown culture name throws CultureNotFoundException, and a null
            // name throws ArgumentNullException.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            UICulture = new CultureInfo(configuredCulture);
            Thread.CurrentThread.CurrentUICulture = UICulture;
        }

        /// <summary>
        /// This is a Helper Method for the culture selection used int the UI.
        /// It is necessary, because we only fetch a IList of names from the Ressource-Files via a .NET mechanism invoked
        /// by the LocalizedStringExtender (derived from the .NET ResourceManager Name *.Locsx).
        /// This Helper function allows to extract the language from the key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string ExtractLanguageFromResourceKey(string key)
        {
            // Returns the text after the last underscore, so "Strings_de-DE" gives "de-DE". A key
            // without an underscore, or ending in one, gives an empty string. A null key throws.
            var lang = "";
            if (key.Contains("_"))
            {
                lang = key.Split('_').Last();
            }
            return lang;
        }

        /// <summary>
        /// Major &gt; 5 covers NT 6 and every later version. An undefined variable is returned
        /// unexpanded, including the percent signs.
        /// </summary>
        static public string GetAllUsersPublicFolder()
        {
            // W7/Vista = windows NT6....
            if (Environment.OSVersion.Version.Major > 5)
            {
                // C:\Users\Public\.. 
                return Environment.ExpandEnvironmentVariables("%PUBLIC%");
            }
            else
            {
                //XP = windows NT5  
                // C:\Documents and Settings\All Users\Documents="C:\Documents and Settings\All Users\" + CSIDL_COMMON_DOCUMENTS]
                return Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%");
            }
        }
        
        #region General - Culture

        /// <summary>
        /// Captured once, when the type initializes. Because InitCultureInfo is a member, this runs
        /// before that method overrides the thread culture, so it keeps the host's regional
        /// culture.
        /// </summary>
        static CultureInfo m_PcCulture = Thread.CurrentThread.CurrentCulture; //default is host/system saved culture

        /// <summary>
        /// In Windows, the thread's culture is determined by the regional settings configured in Control Panel.
        /// This is confusing because it is actually the Region setting in Control Panel that 
        /// determines the Culture (or CurrentCulture) property of System.Threading.Thread.CurrentThread 
        /// (which is the thread property you need to query to get the computer current culture). 
        /// The language version of Windows that you have installed determines the CurrentUICulture property of System.Threading.Thread.CurrentThread
        /// </summary>
        public static CultureInfo PcCulture
        {
            get { return m_PcCulture; }
        }

        /// <summary>
        /// Must stay below m_PcCulture, because it copies that value. It stays equal to PcCulture
        /// until InitCultureInfo runs.
        /// </summary>
        static CultureInfo m_UICulture = m_PcCulture;

        /// <summary>
        /// Culture Info represents a specific Culture, eg.: new CultureInfo("de-DE");
        /// De-DE defines CurrencyDecimalSeparator: ",", DateTimeFormat: d.M.yyyy, TimeFormat: HH:mm:ss, etc..
        /// Change the Language, so make the localized ressource files work
        /// </summary>
        public static CultureInfo UICulture
        {
            get { return m_UICulture; }
            set { m_UICulture = value; }
        }

        /// <summary>
        /// Standard DateTime Format is DateTime.Now.ToString(), yet we do a hardcoded version
        /// It specifies the formatting for filenames and folder names generated
        /// </summary>
        public static string FileAndFolderTimestampFormat
        {
            get { return m_FileAndFolderTimestampFormat; }
        }
        /// <summary>
        /// The escaped h, m and s are literal letters, giving "2013-02-03 17h10m54s". No ':'
        /// appears, because Windows forbids it in file and folder names.
        /// </summary>
        private static string m_FileAndFolderTimestampFormat = "yyyy-MM-dd HH\\hmm\\mss\\s";
        public static string GridTimestampFormat
        {
            get { return m_GridTimestampFormat; }
        }
        /// <summary>
        /// Display only. It gives "2013-02-03  17:10", with two spaces between date and time.
        /// </summary>
        private static string m_GridTimestampFormat = "yyyy-MM-dd  HH:mm";

        #endregion

        #region Device to host specific - IO

        public static string GARRALIA2xxStandardFilePath
        {
            get { return m_GARRALIA2xxStandardFilePath; } 
        }
        /// <summary>
        /// A Unix-style path that ends in '/', so a file name can be appended directly.
        /// </summary>
        static string m_GARRALIA2xxStandardFilePath = @"/home/";
        public static string GARRALIA340StandardFilePath
        {
            get { return m_GARRALIA340StandardFilePath; } 
        }
        static string m_GARRALIA340StandardFilePath = @"/mnt/media/card/records/";

        #endregion

        #region Application settings

        #region Folders, Files

        /// <summary>
        /// Points to ["C:\Documents and Settings\All Users\" or "C:\Users\Public\"]Documents\GARRALIA\GARRALIA270TankTestReporter
        /// </summary>
        public static string OldRootFolder
        {
            get { return m_OldRootFolder; }
        }
        /// <summary>
        /// Differs from RootFolder only in the last folder name.
        /// </summary>
        private static string m_OldRootFolder = GetAllUsersPublicFolder() + @"\Documents\GARRALIA\GARRALIA270TankTestReporter";
        public static string RootFolder
        {
            get { return m_RootFolder; }
        }
        /// <summary>
        /// License, Update, Log, Data, Reports, Templates and Help all read RootFolder during
        /// initialization. Declared above this line, they would see null and become, for example,
        /// "\license.xml".
        /// </summary>
        private static string m_RootFolder = GetAllUsersPublicFolder() + @"\Documents\GARRALIA\GARRALIATankTestReporter";
        public static string LicenseFilePath
        {
            get { return m_LicenseFilePath; }
        }
        private static string m_LicenseFilePath = RootFolder + @"\license.xml";
        public static string UpdateFolder
        {
            get { return m_UpdateFolder; } 
        }
        private static string m_UpdateFolder = RootFolder + @"\Update";
        public static string LoggerFolder
        {
            get { return m_LoggerFolder; }
        }
        private static string m_LoggerFolder = RootFolder + @"\Log";
        public static string DataFolder
        {
            get { return m_DataFolder; }
        }
        private static string m_DataFolder = RootFolder + @"\Data";
        public static string ReportFolder
        {
            get { return m_ReportFolder; }
        }
        private static string m_ReportFolder = RootFolder + @"\Reports";
        public static string ReportNumLicenseSeparator
        {
            get { return m_ReportNumLicenseSeparator; }
        }
        private static string m_ReportNumLicenseSeparator = "-";
        public static string ReportDocumentNumSeparator
        {
            get { return m_ReportDocumentNumSeparator; }
        }
        private static string m_ReportDocumentNumSeparator = ".";
        public static int ReportNumPadLength
        {
            get { return m_ReportNumPadLength; }
        }
        private static int m_ReportNumPadLength = 5;
        public static int ReportDocumentNumPadLength
        {
            get { return m_ReportDocumentNumPadLength; }
        }
        private static int m_ReportDocumentNumPadLength = 2;
        public static int MinimumDatabaseVersion
        {
            get { return m_MinimumDatabaseVersion; }
        }
        private static int m_MinimumDatabaseVersion = 9;
        public static int MaximumDatabaseVersion
        {
            get { return m_MaximumDatabaseVersion; }
        }
        private static int m_MaximumDatabaseVersion = 17;
        public static int MinimumFirmwareVersion
        {
            get { return m_MinimumFirmwareVersion; }
        }
        private static int m_MinimumFirmwareVersion = 1017;
        public static int GARRALIA340MinimumFirmwareVersion
        {
            get { return m_GARRALIA340MinimumFirmwareVersion; }
        }
        /// <summary>
        /// Compared separately from MinimumFirmwareVersion; the two values use different scales.
        /// </summary>
        private static int m_GARRALIA340MinimumFirmwareVersion = 16230;   
        public static string TemplateFolder
        {
            get { return m_TemplateFolder; }
        }
        private static string m_TemplateFolder = RootFolder + @"\Templates"; 
        public static string TemplateRescueFolderName
        {
            get { return m_TemplateRescueFolderName; }
        }
        private static string m_TemplateRescueFolderName = "Backup";
        public static string TemplateMigrationBackupFolderBaseName
        {
            get { return m_TemplateMigrationBackupFolderBaseName; }
        }
        private static string m_TemplateMigrationBackupFolderBaseName = "GARRALIA Backup Previous Version";
        public static string HelpFolder
        {
            get { return m_HelpFolder; }
        }
        private static string m_HelpFolder = RootFolder + @"\Help";
        public static string DeviceDatabaseName
        {
            get { return m_DeviceDatabaseName; }
        }
        private static string m_DeviceDatabaseName = "tanktest.db";
        public static string GARRALIA340DeviceDatabaseName
        {
            get { return m_GARRALIA340DeviceDatabaseName; }
        }
        /// <summary>
        /// The 340 family keeps its database under this name instead of DeviceDatabaseName.
        /// </summary>
        private static string m_GARRALIA340DeviceDatabaseName = "garralia280_tanktest.db";
        public static string HostDatabaseName
        {
            get { return m_HostDatabaseName; }
        }
        private static string m_HostDatabaseName = "TankTestHost.db";
        public static string EmptyDeviceDatabaseName
        {
            get { return m_EmptyDeviceDatabaseName; }
        }
        private static string m_EmptyDeviceDatabaseName = "_EmptyDeviceDatabase.db";
        public static string EmptyDatabasePath
        {
            get { return m_EmptyDatabasePath; }
        }
        /// <summary>
        /// Depends on m_DataFolder and m_EmptyDeviceDatabaseName, which are both declared above.
        /// Moving it higher would combine null values.
        /// </summary>
        private static string m_EmptyDatabasePath = Path.Combine(m_DataFolder, m_EmptyDeviceDatabaseName);
        #endregion

        #endregion

        #region Sensor / measurement constants

        public static float SafetyTolerance
        {
            get { return m_SafetyTolerance; }
        }
        private static float m_SafetyTolerance = 2;

        #endregion
    }
}
