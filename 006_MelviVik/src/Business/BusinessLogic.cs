/*
 * Builds the program's folder and file paths from the all-users public folder. The base folder is
 * computed once when the class is initialised, and every other path appends a fixed suffix to it.
 */
using MelviVik.Helpers;

namespace MelviVik.Business
{
    /// <summary>
    /// The program's working folders and files under %PUBLIC%\Documents\GARRALIA.
    /// </summary>
    public static class BusinessLogic
    {
        /// <summary>
        /// Plain concatenation is used, so a trailing backslash on the public folder would produce
        /// a doubled separator.
        /// </summary>
        private static string m_DynamicUpdateFolder = General.GetAllUsersPublicFolder() + @"\Documents\GARRALIA\GARRALIADynamicUpdate";
        private static string m_OldDynamicUpdateFolder = General.GetAllUsersPublicFolder() + @"\Documents\GARRALIA\GARRALIA270DynamicUpdate";

        public static string p_DynamicUpdateFolder
        {
            get { return m_DynamicUpdateFolder; }
        }

        /// <summary>
        /// Folder of an older version; at start-up it replaces p_DynamicUpdateFolder.
        /// </summary>
        public static string p_OldDynamicUpdateFolder
        {
            get { return m_OldDynamicUpdateFolder; }
        }

        public static string p_LoggerFolder
        {
            // Subfolder paths are rebuilt on every read, but always from the same base, e.g. base
            // plus \Log.
            get { return m_DynamicUpdateFolder + @"\Log"; }
        }

        public static string p_UpdateFolder
        {
            get { return m_DynamicUpdateFolder + @"\Update"; }
        }

        public static string p_BackupFolder
        {
            get { return m_DynamicUpdateFolder + @"\Backup"; }
        }

        public static string p_ProxySettingFileName
        {
            get { return m_DynamicUpdateFolder + @"\ProxySetting.xml"; }
        }

        public static string p_OptionsSettingFileName
        {
            get { return m_DynamicUpdateFolder + @"\OptionsSetting.xml"; }
        }
    }
}
