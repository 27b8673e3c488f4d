using System;
using System.IO;

namespace MelviVik.Tests
{
    /// <summary>
    /// The folder of the FTP and Extranet stand-ins (stubs/Ftp, stubs/Extranet): images under ftp/,
    /// catalogue files under catalogue/. The FTP user and password are "update".
    /// </summary>
    static class UpdateStandIn
    {
        public static readonly string Folder = Environment.GetEnvironmentVariable("UPDATES_DIR") ?? "/tmp/melvivik-updates";

        public static byte[] AddImage(string filePath, string fileName, int size)
        {
            byte[] content = new byte[size];
            new Random(size).NextBytes(content);
            Directory.CreateDirectory(Path.Combine(Folder, "ftp", filePath));
            File.WriteAllBytes(Path.Combine(Folder, "ftp", filePath, fileName), content);
            return content;
        }

        public static string AddFile(string filePath, string fileName, string text)
        {
            string path = Path.Combine(Folder, "ftp", filePath, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public static void SetCatalogue(string name, params string[] lines)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "catalogue"));
            File.WriteAllLines(Path.Combine(Folder, "catalogue", name + ".txt"), lines);
        }
    }
}
