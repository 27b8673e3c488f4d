// A stand-in for the Windows Script Host object library (COM): a shortcut is saved as a plain
// text file that names its target, arguments, description, hot key and working folder.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        string Hotkey { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
            Arguments = "";
            Description = "";
            Hotkey = "";
            WorkingDirectory = "";
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string Description { get; set; }
        public string Hotkey { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            File.WriteAllLines(fullName, new[]
            {
                "[Shortcut]",
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "Description=" + Description,
                "Hotkey=" + Hotkey,
                "WorkingDirectory=" + WorkingDirectory
            });
        }
    }
}
