/*
 * Uploads instrument keys and checks the key text that ends up on the instrument. Keys go up
 * through a transfer form directly, through the 340 upgrade call around stopping and starting a
 * service, and through the frmKeyUpload dialog. For the dialog tests, the form runs modally while
 * DialogDriver's timer fills in the file dialog and records and closes each message box. Each test
 * therefore sees exactly the messages the form showed. The driver must exist before ShowDialog
 * starts, so its timer is already running inside the modal loop. Keys are random hex text of a
 * chosen length, written to a temporary file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Enums;
using MelviVik.TALLALIN;
using MelviVik.TALLALIN.Synchronisation;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// Answers the dialogs a form opens while it runs under Xvfb: picks the file in Mono's file dialog
    /// and notes and closes each message box.
    /// </summary>
    sealed class DialogDriver : IDisposable
    {
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread's message loop, so it keeps ticking inside
        /// ShowDialog and may touch the open forms.
        /// </summary>
        readonly Timer m_timer = new Timer { Interval = 100 };
        public readonly List<string> Messages = new List<string>();

        public DialogDriver(string file)
        {
            m_timer.Tick += (s, e) =>
            {
                // ToArray copies the list first, because clicking or closing a form changes
                // Application.OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name == "DialogForm")
                    {
                        // The file dialog form keeps its dialog object in a private field named
                        // owner. The path is typed into that dialog's file-name box and its
                        // open/save button is clicked.
                        object dialog = Field(f, "owner");
                        ((ComboBox)Field(dialog, "fileNameComboBox")).Text = file;
                        ((Button)Field(dialog, "openSaveButton")).PerformClick();
                    }
                    else if (f.GetType().Name == "MessageBoxForm")
                    {
                        // The text is recorded before the box is closed, so Messages keeps the
                        // order in which the boxes appeared.
                        Messages.Add((string)Field(f, "msgbox_text"));
                        f.Close();
                    }
                }
            };
            m_timer.Start();
        }

        static object Field(object o, string name)
        {
            // Walks up the base types, because GetField with NonPublic does not return private
            // fields declared in a base class. A name found on no level throws
            // MissingFieldException naming the object's own type.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null)
                    return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public void Dispose()
        {
            // Disposing the timer stops further ticks once the form has closed.
            m_timer.Dispose();
        }
    }

    [Collection("Instrument")]
    public class KeyUploadTests
    {
        /// <summary>
        /// Five 32-digit GUIDs give 160 hex characters, so any length up to 160 works. The tests
        /// use 100, 130, 140 and 150.
        /// </summary>
        static string NewKey(int length) => string.Concat(Enumerable.Repeat(Guid.NewGuid().ToString("N"), 5)).Substring(0, length);

        static string KeyFile(string key)
        {
            // The GUID file name keeps each test's key file apart from the others.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdtkey");
            File.WriteAllText(path, key);
            return path;
        }

        /// <summary>Opens frmKeyUpload, optionally types an address, presses Upload key and returns the messages shown.</summary>
        static List<string> UploadWithDialog(DeviceFamilyType connected, string customAddress, string keyFile)
        {
            using (frmKeyUpload form = new frmKeyUpload(connected))
            using (DialogDriver driver = new DialogDriver(keyFile))
            {
                // The steps run in Shown, after ShowDialog has started its loop, so dialogs opened
                // by the click are answered by the driver's timer.
                form.Shown += (s, e) =>
                {
                    if (customAddress != null)
                    {
                        ((RadioButton)form.Controls["rb_Custom"]).Checked = true;
                        form.Controls["txt_UploadIP"].Text = customAddress;
                    }
                    ((Button)form.Controls["btn_UploadKey"]).PerformClick();
                    // If the click leaves the form open, it is closed here so that ShowDialog
                    // returns.
                    if (form.Visible)
                        form.Close();
                };
                form.ShowDialog();
                return driver.Messages;
            }
        }

        [Fact]
        public void Key_upload_to_a_27x_is_stored_and_a_repeat_is_refused()
        {
            byte[] key = Encoding.ASCII.GetBytes(NewKey(130));
            // The file stored on the instrument must hold exactly the uploaded ASCII key.
            Instrument.Form(Instrument.Tallalin).UploadKey(key);
            Assert.Equal(Encoding.ASCII.GetString(key), Instrument.Sh(DeviceFamilyType.GARRALIA2xx, "cat /home/garralia270app.key"));

            // A repeat upload must fail with 'Key already installed'. If nothing is thrown,
            // refused?.Message is null and the equality fails.
            Exception refused = Record.Exception(() => Instrument.Form(Instrument.Tallalin).UploadKey(key));
            Assert.Equal("Key already installed", refused?.Message);
        }

        [Theory]
        [InlineData(true, "0", "Key upgraded")]
        [InlineData(false, "1", "garralia280 is running: stop it before upgrading the key")]
        public void Key_upgrade_on_a_340_between_stop_and_start(bool stopFirst, string status, string message)
        {
            TransferForm tf = Instrument.Form(Instrument.Garralia340);
            tf.SetDeviceFamily(DeviceFamilyType.GARRALIA340);
            if (stopFirst)
            {
                tf.AddSystemCommandScp("/sbin/garralia280stop", false);
                // Instrument.Run sends the queued stop command, and its result must be true.
                Assert.True(Instrument.Run(tf).result);
            }

            // Only when the service was stopped first is the key upgraded: status '0' and a name
            // starting 'key-'. Otherwise the status is '1' and a running message comes back.
            bool upgraded = tf.Upgrade340Key(NewKey(140), out string gotStatus, out string gotMessage, out string keyName);
            // The start command runs in both cases, so the instrument is left with the service
            // running for later tests.
            tf.AddSystemCommandScp("/sbin/garralia280start", false);
            Assert.True(Instrument.Run(tf).result);

            Assert.Equal((stopFirst, status, message), (upgraded, gotStatus, gotMessage));
            Assert.Equal(stopFirst, keyName.StartsWith("key-"));
        }

        [Theory]
        [InlineData(DeviceFamilyType.GARRALIA27x, false)]
        [InlineData(DeviceFamilyType.GARRALIA27x, true)]
        [InlineData(DeviceFamilyType.GARRALIA340, false)]
        public void Key_dialog_uploads_the_key_file(DeviceFamilyType connected, bool typedAddress)
        {
            // the typed address is the 340 stand-in's, which takes a 27x key on its control service as well
            DeviceFamilyType device = connected == DeviceFamilyType.GARRALIA340 || typedAddress ? DeviceFamilyType.GARRALIA340 : DeviceFamilyType.GARRALIA2xx;
            // The preceding line picks the instrument the key must land on: the 340 when it is
            // connected or its address is typed, otherwise the 2xx.
            string key = NewKey(150);

            List<string> messages = UploadWithDialog(connected, typedAddress ? Instrument.Garralia340 : null, KeyFile(key));

            Assert.Equal(key, Instrument.Sh(device, device == DeviceFamilyType.GARRALIA340 ? "cat /home/garralia280.key" : "cat /home/garralia270app.key"));
            if (connected == DeviceFamilyType.GARRALIA340)
            {
                // On the 340 the dialog shows one success message with an 8-hex-digit key name.
                // pidof must then print a process id, meaning the service runs again.
                Assert.Matches("^Key 'key-[0-9a-f]{8}' upgraded successfully$", Assert.Single(messages));
                Assert.NotEqual(string.Empty, Instrument.Sh(device, "pidof garralia280"));
            }
            else
            {
                // On the 27x path a successful upload shows no message, so any message box fails
                // the test.
                Assert.Empty(messages);
            }
        }

        [Fact]
        public void Key_dialog_uploads_a_key_file_on_a_read_only_medium()
        {
            string key = NewKey(150);
            string file = KeyFile(key);
            // immutable, so not even root may open it for writing
            Process.Start("chattr", "+i " + file).WaitForExit();
            try
            {
                // The upload must succeed with no message, so the dialog reads the key without
                // needing write access to the file.
                Assert.Empty(UploadWithDialog(DeviceFamilyType.GARRALIA27x, null, file));
                Assert.Equal(key, Instrument.Sh(DeviceFamilyType.GARRALIA2xx, "cat /home/garralia270app.key"));
            }
            finally
            {
                // The attribute is cleared in finally, so the temporary file stays removable even
                // if an assertion fails.
                Process.Start("chattr", "-i " + file).WaitForExit();
            }
        }

        [Fact]
        public void Key_dialog_refuses_a_key_file_under_120_bytes()
        {
            // 100 characters is under the 120-byte minimum, so exactly one message box, containing
            // 'Key size too small', must appear.
            List<string> messages = UploadWithDialog(DeviceFamilyType.GARRALIA27x, null, KeyFile(NewKey(100)));

            Assert.Contains("Key size too small", Assert.Single(messages));
        }
    }
}
