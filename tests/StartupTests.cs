using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// Program.Main in a child Mono process on the test's display; xdotool presses Escape
    /// (the Cancel button) in the licence dialog.
    /// </summary>
    [Collection("Licence")]
    public class StartupTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartEndsInLicenceDialogAndCancelEndsTheProgram(bool oldFolderExists)
        {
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

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelviVik.exe") + "\"");
            start.UseShellExecute = false;
            start.EnvironmentVariables["PUBLIC"] = pub;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            using (Process escape = Process.Start(new ProcessStartInfo("xdotool", "search --sync --name ^Licence$ key --window %1 Escape") { UseShellExecute = false }))
            {
                bool ended = program.WaitForExit(60000);
                if (!ended)
                    program.Kill();
                if (!escape.HasExited)
                    escape.Kill();
                Assert.True(ended);
                Assert.Equal(1, program.ExitCode);
            }

            Assert.False(Directory.Exists(oldFolder));
            Assert.Equal(oldFolderExists, File.Exists(Path.Combine(folder, "device.xml")));
            Assert.False(File.Exists(Path.Combine(folder, "default.xml")));
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "Log"))[0]);
            Assert.Contains("Starting application.", log);
            Assert.Contains("No valid software license.", log);
        }
    }
}
