/*
 * A plain data record for one help file: its language, resource and file keys, display title, file
 * name, folder and path.
 */
namespace TankTest.Common
{
    public class HelpFile
    {
        public string LanguageCode { get; set; }
        public string ResourceKey { get; set; }
        public string FileKey { get; set; }
        public string FriendlyTitle { get; set; }
        public string FileName { get; set; }
        public string FolderPath { get; set; }
        public string FilePath { get; set; }
    }
}
