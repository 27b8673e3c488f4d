/*
 * Starts the built program under Mono as a child process, drives its licence dialog with xdotool,
 * and then checks the files and the log it leaves under a PUBLIC folder set to a test directory.
 * The cases are: a fresh folder; an older GARRALIA270DynamicUpdate folder whose device.xml must
 * end up in the new folder; and importing a licence file before cancelling. Each case must end
 * with exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// Program.Main in a child Mono process on the test's display; xdotool presses Escape
    /// (the Cancel button) in the licence dialog, or first imports a licence file that does not
    /// check, closes the message box and clicks Cancel.
    /// </summary>
    [Collection("Licence")]
    public class StartupTests
    {
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void StartEndsInLicenceDialogAndCancelEndsTheProgram(bool oldFolderExists, bool importFirst)
        {
            // The directory of a new test file is passed as PUBLIC, so every file the program
            // writes lands below it.
            string pub = Path.GetDirectoryName(TestFiles.NewDbFile("public"));
            string folder = Path.Combine(pub, "Documents", "GARRALIA", "GARRALIADynamicUpdate");
            string oldFolder = Path.Combine(pub, "Documents", "GARRALIA", "GARRALIA270DynamicUpdate");
            if (oldFolderExists)
            {
                Directory.CreateDirectory(oldFolder);
                File.WriteAllText(Path.Combine(oldFolder, "device.xml"), "<Device/>");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "default.xml"), "<GARRALIAUpdaterConfiguration/>");
            }

            // Import... (the file dialog opens under the pointer, which takes the keys), then the
            // message box's OK in the dialog's middle, then Cancel.
            string licence = Path.Combine(pub, "imported.xml"), script = Path.Combine(pub, "import.xdo");
            // The file to import; the test later looks for its HardwareCode 7654321 in
            // license.xml.
            File.WriteAllText(licence, "<GARRALIAUpdaterConfiguration><LicenseParameters><Serial>123456</Serial><HardwareCode>7654321</HardwareCode>"
                + "</LicenseParameters></GARRALIAUpdaterConfiguration>");
            // %1 is the window that search found, and the coordinates are relative to it. --sync
            // makes xdotool wait until the window exists, so it can start together with the
            // program.
            File.WriteAllText(script, "search --sync --maxdepth 1 --name ^Licence$ mousemove --window %1 60 247 click 1 sleep 3\ntype --delay 20 " + licence
                + "\nkey Return sleep 2 mousemove --window %1 212 136 sleep 0.5 key Return sleep 1 mousemove --window %1 367 247 click 1\n");
            // Without the import, Escape goes straight to the dialog found by its title.
            string keys = importFirst ? script : "search --sync --name ^Licence$ key --window %1 Escape";

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelviVik.exe") + "\"");
            start.UseShellExecute = false;
            start.EnvironmentVariables["PUBLIC"] = pub;
            // Lets Mono resolve Windows-style paths, with any case and backslashes, on this file
            // system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            using (Process escape = Process.Start(new ProcessStartInfo("xdotool", keys) { UseShellExecute = false }))
            {
                // Waits up to 60 seconds. A hung program is killed so the test fails instead of
                // blocking, and a still-running xdotool is killed as well.
                bool ended = program.WaitForExit(60000);
                if (!ended)
                    program.Kill();
                if (!escape.HasExited)
                    escape.Kill();
                Assert.True(ended);
                Assert.Equal(1, program.ExitCode);
            }

            // After start the old folder is gone, its device.xml is in the new folder, and
            // default.xml has been removed.
            Assert.False(Directory.Exists(oldFolder));
            Assert.Equal(oldFolderExists, File.Exists(Path.Combine(folder, "device.xml")));
            Assert.False(File.Exists(Path.Combine(folder, "default.xml")));
            string licenceFile = Path.Combine(folder, "license.xml");
            // license.xml holds the imported code only in the import case.
            Assert.Equal(importFirst, File.Exists(licenceFile) && File.ReadAllText(licenceFile).Contains("7654321"));
            // First file in the Log folder, which must exist in every case.
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Log"))[0]);
            Assert.Contains("Starting application.", log);
            Assert.Contains("No valid software license.", log);
        }
    }
}
