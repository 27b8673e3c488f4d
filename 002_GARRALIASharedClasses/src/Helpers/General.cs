using System.IO;

namespace GARRALIA.SharedClasses.Helpers
{
    public static class General
    {
        /// <summary>
        /// Path of the folder folderName in the program's folder directory (no trailing separator).
        /// </summary>
        public static string GetFolderInProject(string directory, string folderName)
        {
            return Path.Combine(directory, folderName);
        }
    }
}
