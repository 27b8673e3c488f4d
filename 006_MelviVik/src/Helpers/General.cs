using MelviVik.Business;
using MelviVik.Properties;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;

namespace MelviVik.Helpers
{
    class General
    {
        /// <summary>
        /// Get a string from the App setting.
        /// </summary>
        /// <param name="_key">The key for the value.</param>
        /// <returns></returns>
        public static string GetAppSetting(string _key)
        {
            string s = "";
            try
            {
                if (Settings.Default.Properties[_key] != null)
                {
                    // A key declared in the settings file yields its declared default value, not
                    // any user-scoped value saved at runtime.
                    s = (string)MelviVik.Properties.Settings.Default.Properties[_key].DefaultValue;
                }
                else
                {
                    // A key found in neither source throws here, and the catch below turns that
                    // into an empty string.
                    s = ConfigurationManager.AppSettings[_key].ToString();
                }
            }
            catch (Exception ex)
            {
            }
            // The result is never null: an empty string means the key was not found or could not
            // be read.
            return s;
        }

        /// <summary>
        /// Get the default folder for the application files.
        /// </summary>
        /// <returns></returns>
        public static string GetAllUsersPublicFolder()
        {
            var env = Environment.OSVersion;
            // Major version 6 and above has %PUBLIC%; older systems fall back to
            // %ALLUSERSPROFILE%.
            if (env.Version.Major > 5)
                return Environment.ExpandEnvironmentVariables("%PUBLIC%");
            else
                return Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%");
        }

        /// <summary>
        /// Get the current app version.
        /// </summary>
        /// <returns></returns>
        public static int GetAppVersion()
        {
            var sb = new StringBuilder();
            Version asmVersion = Assembly.GetExecutingAssembly().GetName().Version;
            sb.Append(asmVersion.Major.ToString());
            sb.Append(asmVersion.Minor.ToString().PadLeft(2, '0'));
            sb.Append(asmVersion.Build.ToString().PadLeft(4, '0'));
            sb.Append(asmVersion.Revision.ToString().PadLeft(2, '0'));
            // A major of 22 or more pushes the digit string past Int32 range and makes Convert
            // throw.
            return Convert.ToInt32(sb.ToString());
        }

        /// <summary>
        /// Get the application name.
        /// </summary>
        /// <returns></returns>
        public static string GetAppName()
        {
            string APPNAME;
            APPNAME = Helpers.General.GetAppSetting("APPNAME");
            if (APPNAME == "")
            {
                APPNAME = Assembly.GetExecutingAssembly().GetName().Name;
            }
            return APPNAME;
        }

        /// <summary>
        /// Get the GARRALIA Checker path.
        /// </summary>
        /// <returns>The path for the GARRALIA Checker.</returns>
        public static string GetCheckerUpdateFolder()
        {
            return Path.Combine(GetUpdateFolder(), "GARRALIAChecker");
        }

        /// <summary>
        /// Get the update folder.
        /// </summary>
        /// <returns>The path for the update folder.</returns>
        public static string GetUpdateFolder()
        {
            return Path.Combine(GetSaveStorageFolder(), "Update");
        }

        /// <summary>
        /// Get the update folder of an application: the update folder itself for null, else its
        /// subfolder of that name.
        /// </summary>
        public static string GetUpdateFolder(string appName)
        {
            return appName == null ? GetUpdateFolder() : Path.Combine(GetUpdateFolder(), appName);
        }

        /// <summary>
        /// Get the folder the RAPsodyBox update package is downloaded to; the same for every product.
        /// </summary>
        public static string GetRAPsodyBoxUpdateFolder(GARRALIA.SharedClasses.Enums.SoftwareCode softwareCode)
        {
            return GetUpdateFolder("SDTRAPsodyBox");
        }

        /// <summary>
        /// Get the folder save storage.
        /// </summary>
        /// <returns>The path for the folder save storage.</returns>
        public static string GetSaveStorageFolder()
        {
            // The trailing backslash lets callers either Path.Combine onto this value or
            // concatenate to it.
            return BusinessLogic.p_DynamicUpdateFolder + "\\";
        }

        /// <summary>
        /// Create the GARRALIA Checker folder.
        /// </summary>
        public static void CreateCheckerUpdateFolder()
        {
            try
            {
                // This builds the same path that GetCheckerUpdateFolder returns.
                string folderPath = GetUpdateFolder() + "\\" + "GARRALIAChecker";
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Create .bin files for checker from runtime folder in bin folder.
        /// </summary>
        public static void CreateGARRALIACheckerInBin()
        {
            try
            {
                string cPath = AppDomain.CurrentDomain.BaseDirectory;
                string patternMatch = "GARRALIADynamicUpdate";
                // LastIndexOf finds the last occurrence of the pattern, which is used as the root
                // holding the Resources folder.
                int nIndex = cPath.LastIndexOf(patternMatch);
                string runtimeCheckerSource = string.Empty;
                if (nIndex != -1)
                {
                    runtimeCheckerSource = Path.Combine(cPath.Substring(0, nIndex + patternMatch.Length), "Resources\\GARRALIAChecker");
                }
                // BaseDirectory ends with a separator, so plain concatenation forms a valid path
                // here.
                if (!Directory.Exists(cPath + "Resources\\GARRALIAChecker"))
                    Directory.CreateDirectory(cPath + "Resources\\GARRALIAChecker");

                // When the pattern is absent, the source stays empty and GetFiles throws; the
                // catch below only logs it.
                foreach (string file in Directory.GetFiles(runtimeCheckerSource, "*.*", SearchOption.AllDirectories))
                {
                    // Replacing the source prefix keeps each file's subfolder layout under the
                    // destination, and existing files are overwritten.
                    Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(runtimeCheckerSource, Path.Combine(cPath, "Resources\\GARRALIAChecker"))));
                    File.Copy(file, file.Replace(runtimeCheckerSource, Path.Combine(cPath, "Resources\\GARRALIAChecker")), true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
