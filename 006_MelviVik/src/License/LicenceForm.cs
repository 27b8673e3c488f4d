/*
 * Collects licence data for this PC and writes it, or installs a licence file, at the path
 * LicenseLogic gives. The constructor lists only the default culture and computes the hardware
 * code once. OK trims the typed fields and passes them, with that code, to both store methods of
 * XMLLicenseInfo. Import overwrites the licence file with the chosen file and re-runs the licence
 * check before closing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Enums;
using MelviVik.Base_Classes;
using MelviVik.XML;
using SingletonLogger.Logger;

namespace MelviVik.License
{
    /// <summary>
    /// Licence dialog: shows this PC's hardware code and stores the serial, update licence, user
    /// name and company typed in (OK, the caller checks again), or imports a licence file (Ignore,
    /// only when the imported licence checks valid). Cancel gives up.
    /// </summary>
    public partial class LicenceForm : Form
    {
        /// <summary>
        /// Stays empty when hardware code generation fails, and OK then stores an empty code.
        /// </summary>
        private string m_hardwareCode = string.Empty;

        public LicenceForm()
        {
            InitializeComponent();
            cbLanguage.Items.Add(BLShared.DefaultCulture.Name);
            cbLanguage.SelectedIndex = 0;
            try
            {
                int hwc;
                new LicenseEncrypt().GenerateHardwareCode(out hwc);
                m_hardwareCode = hwc.ToString();
                txtHardwareCode.Text = m_hardwareCode;
            }
            catch (Exception ex)
            {
                txtHardwareCode.Text = "not available";
                Log.Instance.LogMsg("Could not generate the hardware code: " + ex.Message, Log.Level.ERROR);
            }
        }

        public bool ShowLanguageList
        {
            get { return cbLanguage.Enabled; }
            set { cbLanguage.Enabled = cbLanguage.Visible = lblLanguage.Visible = value; }
        }

        private void cbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Since only the default culture is listed, this sets that culture.
            BLShared.CurrentUICulture = new CultureInfo((string)cbLanguage.SelectedItem);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            LicenseInfo licInfo = new LicenseInfo();
            licInfo.p_SerialNr = txtSerial.Text.Trim();
            licInfo.p_HardwareCode = m_hardwareCode;
            licInfo.p_UpdateLicenseNr = txtUpdateLicence.Text.Trim();
            licInfo.p_Username = txtUsername.Text.Trim();
            licInfo.p_Company = txtCompany.Text.Trim();

            // Nothing typed is validated here; the stored values are checked later by the caller,
            // and setting DialogResult closes the modal dialog.
            XMLLicenseInfo xmlLicInfo = new XMLLicenseInfo(new LicenseLogic(false).p_fullFileName);
            xmlLicInfo.OpenDocument();
            xmlLicInfo.StoreLicenceParameters(licInfo);
            xmlLicInfo.StoreUpdateLicenceParameters(licInfo);
            DialogResult = DialogResult.OK;
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "Licence file (*.xml)|*.xml";
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    LicenseLogic license = new LicenseLogic(false);
                    // The chosen file replaces any existing licence file before the check, and it
                    // stays there when the check fails.
                    File.Copy(dlg.FileName, license.p_fullFileName, true);
                    license.CheckForValidLicence(SoftwareCode.DynamicUpdater);
                    // Only an active licence after CheckForValidLicence for DynamicUpdater closes
                    // the dialog with Ignore; otherwise the dialog stays open.
                    if (license.CheckActiveLicence())
                    {
                        DialogResult = DialogResult.Ignore;
                        return;
                    }
                    MessageBox.Show(this, "The imported licence is not valid on this PC.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Exception ex)
                {
                    // Copy and check errors are shown as a message, and the dialog stays open for
                    // another try.
                    MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
