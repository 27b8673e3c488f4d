/*
 * Makes a string usable as a folder name by replacing each run of invalid file-name characters,
 * and any trailing dots, with one underscore; "a:b." becomes "a_b_".
 */
using System.IO;
using System.Text.RegularExpressions;

namespace TankTest.Common.Helpers
{
    public static class IO
    {
        public static string CleanDirectoryName(string name)
        {
            string invalidFileNameChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
            string invalidFileNameRegexPattern = string.Format(@"([{0}]*\.+$)|([{0}]+)", invalidFileNameChars);
            return Regex.Replace(name, invalidFileNameRegexPattern, "_");
        }
    }
    
}
