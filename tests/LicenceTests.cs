/*
 * Covers licence handling. CheckActiveLicence returns false and logs why for a missing file, an
 * unclosed document, or a complete file whose codes are rejected. Serial and hardware codes of the
 * wrong length fail without the generic check error. Text typed into LicenceForm ends up in the
 * licence XML that XMLLicenseInfo reads back. LogCapture registers with the process-wide Log
 * singleton, so each test can search the messages logged after it started.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Enums;
using MelviVik.License;
using MelviVik.XML;
using SingletonLogger.Logger;
using Xunit;

namespace MelviVik.Tests
{
    /// <summary>
    /// The class belongs to the xUnit collection named Licence, whose members run one after another
    /// rather than in parallel.
    /// </summary>
    [Collection("Licence")]
    public class LicenceTests
    {
        /// <summary>
        /// A null content writes no file, so the logged reason ends in ' not found'. The unclosed
        /// document and the complete one with a serial, hardware code and update licence both end
        /// in the generic check error.
        /// </summary>
        [Theory]
        [InlineData(null, " not found")]
        [InlineData("<GARRALIAUpdaterConfiguration><LicenseParameters>", "Error during license check")]
        [InlineData("<GARRALIAUpdaterConfiguration><LicenseParameters><Serial>123456</Serial><HardwareCode>7654321</HardwareCode></LicenseParameters>"
            + "<UpdateLicenseParameters><UpdateLicense>12345678</UpdateLicense></UpdateLicenseParameters></GARRALIAUpdaterConfiguration>", "Error during license check")]
        public void CheckIsFalseAndLogsWhy(string content, string logged)
        {
            // Started before LicenseLogic is built, so messages from construction as well as from
            // the check are captured.
            LogCapture log = LogCapture.Start();
            string file = TestFiles.NewDbFile("license.xml");
            if (content != null)
                File.WriteAllText(file, content);

            LicenseLogic license = new LicenseLogic(file, SoftwareCode.DynamicUpdater);

            Assert.False(license.CheckActiveLicence());
            // Captured lines are prefixed with the level, so a substring match is used instead of
            // equality.
            Assert.Contains(log.Lines, l => l.Contains(logged));
        }

        /// <summary>
        /// Hardware codes of 5 and 10 digits and a serial of 10 digits each fall outside the
        /// accepted length. The other value, 123456, has six digits and is inside it.
        /// </summary>
        [Theory]
        [InlineData("12345", "123456")]
        [InlineData("1234567890", "123456")]
        [InlineData("123456", "1234567890")]
        public void CodesOutsideSixToNineDigitsFailBeforeTheHardwareIsAsked(string hardwareCode, string serial)
        {
            LogCapture log = LogCapture.Start();
            string file = TestFiles.NewDbFile("license.xml");
            File.WriteAllText(file, "<GARRALIAUpdaterConfiguration><LicenseParameters><Serial>" + serial + "</Serial><HardwareCode>" + hardwareCode
                + "</HardwareCode></LicenseParameters></GARRALIAUpdaterConfiguration>");

            Assert.False(new LicenseLogic(file, SoftwareCode.DynamicUpdater).CheckActiveLicence());
            // Without the generic error in the log, the false result came from the length check,
            // before the path that logs 'Error during license check'.
            Assert.DoesNotContain(log.Lines, l => l.Contains("Error during license check"));
        }

        [Fact]
        public void LicenceFormStoresWhatIsTyped()
        {
            string file = TestFiles.NewDbFile("license.xml");
            // The LicenseLogic instance is discarded. Only its construction with this path comes
            // before the form, which is given no path yet stores into this file, as the read-back
            // below checks.
            new LicenseLogic(file, SoftwareCode.DynamicUpdater);
            using (LicenceForm form = new LicenceForm())
            {
                // The form is shown before its fields are set, so its controls exist when the OK
                // click handler runs.
                form.Show();
                form.Controls["txtSerial"].Text = "123456";
                form.Controls["txtUpdateLicence"].Text = "987654321";
                form.Controls["txtUsername"].Text = "Ann";
                form.Controls["txtCompany"].Text = "Works Ltd";
                ((Button)form.Controls["btnOK"]).PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }

            // A fresh reader takes the file back. OpenDocument comes first, then both sections
            // fill the same LicenseInfo through ref.
            XMLLicenseInfo xml = new XMLLicenseInfo(file);
            LicenseInfo info = new LicenseInfo();
            xml.OpenDocument();
            xml.LoadLicenceParameters(ref info);
            xml.LoadUpdateLicenceParameters(ref info);
            Assert.Equal(new[] { "123456", "987654321", "Ann", "Works Ltd" }, new[] { info.p_SerialNr, info.p_UpdateLicenseNr, info.p_Username, info.p_Company });
        }
    }

    /// <summary>
    /// Collects the messages logged from now on.
    /// </summary>
    class LogCapture : ILogObserver
    {
        /// <summary>
        /// Locked in both LogMsg and Lines, because messages can arrive while a test is reading.
        /// </summary>
        private readonly List<string> m_lines = new List<string>();

        public static LogCapture Start()
        {
            LogCapture capture = new LogCapture();
            // Nothing here unregisters the capture, so it keeps collecting for the rest of the
            // run.
            Log.Instance.RegisterObserver(capture);
            return capture;
        }

        public List<string> Lines
        {
            // Returns a copy taken under the lock, so a caller can enumerate it while LogMsg keeps
            // appending.
            get { lock (m_lines) return m_lines.ToList(); }
        }

        public void LogMsg(string msg, Log.Level level)
        {
            lock (m_lines)
                m_lines.Add(level + " " + msg);
        }

        /// <summary>
        /// Left empty: the capture holds nothing that needs releasing when the logger ends.
        /// </summary>
        public void Terminate()
        {
        }
    }
}
