/*
 * Creates Windows shortcut (.lnk) files through the Windows Script Host shell object. The
 * two-argument overload forwards to the full one with no description, arguments, hot key or
 * working directory. A shortcut file that already exists is left as it is and not overwritten.
 */
using System;
using IWshRuntimeLibrary;
using System.IO;

namespace TankTest.BAL
{
    public class ShortcutHelpers
    {
        #region Methods
        public void CreateShortcut(string SourceFile, string ShortcutFile)
        {
            CreateShortcut(SourceFile, ShortcutFile, null, null, null, null);
        }

        public void CreateShortcut(string SourceFile, string ShortcutFile, string Description, string Arguments, string HotKey, string WorkingDirectory)
        {
            if (string.IsNullOrEmpty(SourceFile))
            {
                throw new ArgumentNullException("SourceFile");
            }
            if (string.IsNullOrEmpty(ShortcutFile))
            {
                throw new ArgumentNullException("ShortcutFile");
            }

            // Adds the extension when it is missing, so "Tool" becomes "Tool.lnk". The check is
            // case-sensitive, so "Tool.LNK" becomes "Tool.LNK.lnk".
            if (!ShortcutFile.EndsWith(".lnk"))
            {
                ShortcutFile += ".lnk";
            }

            if (!System.IO.File.Exists(ShortcutFile))
            {
                WshShellClass shell = new WshShellClass();

                // This only builds the shortcut object in memory; nothing reaches disk until Save
                // is called below.
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(ShortcutFile);

                shortcut.TargetPath = SourceFile;
                shortcut.Description = Description;

                if (!string.IsNullOrEmpty(Arguments))
                {
                    shortcut.Arguments = Arguments;
                }
                if (!string.IsNullOrEmpty(HotKey))
                {
                    shortcut.Hotkey = HotKey;
                }

                if (!string.IsNullOrEmpty(WorkingDirectory))
                {
                    shortcut.WorkingDirectory = WorkingDirectory;
                }

                shortcut.Save();
            }
        }
        #endregion

    }
}
