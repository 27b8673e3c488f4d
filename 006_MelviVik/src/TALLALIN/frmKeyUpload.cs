/*
 * Lets the user pick a key file and send it to the connected device, either at the address the
 * helper returns for the device family (the USB choice) or at an address typed into the text box.
 * The upload click first resolves the target address into m_IPAddress, then reads the whole file
 * and rejects anything under 120 bytes. GARRALIA27x devices get the raw bytes through one
 * TransferForm. Other families get the bytes decoded as UTF-8 and go through a stop, upgrade and
 * restart sequence of remote commands. The radio buttons only switch whether the address box can
 * be edited.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Enums;
using GARRALIA.SharedClasses.Helpers;
using MelviVik.TALLALIN.Synchronisation;
using SingletonLogger.Logger;


namespace MelviVik.TALLALIN
{

  public class frmKeyUpload : Form
  {
    /// <summary>
    /// Set once in the constructor; it picks both the default address and which upload path runs.
    /// </summary>
    readonly DeviceFamilyType m_ConnectedDeviceFamily;

    IContainer components;
    RadioButton rb_Custom;
    RadioButton rb_USB;
    Label lbl_progress;
    TextBox txt_UploadIP;
    Button btn_Close;
    Button btn_UploadKey;

    public frmKeyUpload(DeviceFamilyType connectedDevice)
    {
      InitializeComponent();

      m_ConnectedDeviceFamily = connectedDevice;

      txt_UploadIP.Text = Utils.GetDeviceIPAdresse(m_ConnectedDeviceFamily);

      rb_USB.Checked = true;

      // rb_USB is already checked by InitializeComponent, so no CheckedChanged fires and the text
      // box has to be disabled here.
      txt_UploadIP.Enabled = false;

      lbl_progress.Text = string.Empty;
    }

    /// <summary>
    /// Target address for the current upload. GetIPAddress fills it and both upload paths read it,
    /// so GetIPAddress must run first.
    /// </summary>
    string m_IPAddress = string.Empty;

    void btn_UploadKey_Click(object sender, EventArgs e)
    {
      // Returns before the file dialog opens when a typed address fails to parse, because the
      // error has already been shown.
      if (!GetIPAddress()) return;

      OpenFileDialog fileDlg = new OpenFileDialog();

      // Only GARRALIA27x takes the direct upload; every other family goes through Upgrade340Key.
      if (m_ConnectedDeviceFamily == DeviceFamilyType.GARRALIA27x)
      {
        fileDlg.Title = "Open TALLALIN key file";
        fileDlg.Filter = "TALLALIN Key Files|*.sdtkey";
      }
      else
      {
        fileDlg.Title = "Open GARRALIA340 key file";
        fileDlg.Filter = "GARRALIA340 Key Files|*.sdtkey";
      }

      if (fileDlg.ShowDialog() == DialogResult.OK)
      {
        var data = new byte[0];
        // Reads the whole file into memory in one call; the stream length is cast to int.
        using (BinaryReader sr = new BinaryReader(File.Open(fileDlg.FileName, FileMode.Open, FileAccess.Read)))
        {
          int length = (int)sr.BaseStream.Length;
          data = sr.ReadBytes(length);
        }

        try
        {
          // A 100-byte file ends up here. The catch shows the message and the form stays open for
          // another try.
          if (data.Length < 120)
            throw new Exception("Key size too small. File probably corrupt.\n");

          TransferForm tf = new TransferForm(m_IPAddress, true);
          if (m_ConnectedDeviceFamily == DeviceFamilyType.GARRALIA27x)
          {
            tf.UploadKey(data);
          }
          else
          {
            Upgrade340Key(System.Text.Encoding.UTF8.GetString(data));
          }
          tf.Dispose();

          // Reached only when the chosen path did not throw. Upgrade340Key reports its own
          // failures in message boxes, so the form also closes after those.
          Close();
        }
        catch (Exception ex)
        {
          MessageBox.Show("Error uploading key:\n" + ex.Message);
          return;
        }
      }
    }

    private bool GetIPAddress()
    {
      if (rb_USB.Checked)
      {
        m_IPAddress = Utils.GetDeviceIPAdresse(m_ConnectedDeviceFamily);
        return true;
      }

      try
      {
        string[] fields = txt_UploadIP.Text.Split('.');
        if (fields.Length == 4)
        {
          int fieldNumber = 1;
          foreach (string s in fields)
          {
            // Convert.ToByte throws FormatException for non-numeric text and OverflowException for
            // values above 255, and each catch below reports these.
            if (Convert.ToByte(s) > 255)
              throw new Exception($"IP address field {fieldNumber} may not exceed 255.");

            fieldNumber++;
          }

          m_IPAddress = txt_UploadIP.Text;
          return true;
        }

        throw new Exception("No 4 valid fields separated by a point.");
      }
      catch (FormatException fex)
      {
        MessageBox.Show(
                        "No correct IP address:\n" + fex.Message,
                        "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Warning);

        return false;
      }
      catch (Exception ex)
      {
        MessageBox.Show("No correct IP address:\n" + ex.Message, "Parse error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return false;
      }
    }

    private void Upgrade340Key(string key)
    {
      Utils.GetDeviceIPAdresse(m_ConnectedDeviceFamily);
      Utils.GetDevicePwd(m_ConnectedDeviceFamily);

      // Refresh repaints the label right away, because the UI thread stays busy in the modal
      // transfers that follow.
      lbl_progress.Text = "Stopping garralia340 app";
      lbl_progress.Refresh();

      TransferForm fm = new TransferForm(
               m_IPAddress,
               true,
               currentFileTransfer: null,
               totalFileTransfer: null,
               log: null);

      fm.SetDeviceFamily(m_ConnectedDeviceFamily);
      fm.AddSystemCommandScp("/sbin/garralia280stop", false);
      // The modal dialog runs the queued stop command, and p_result is read once it closes.
      fm.ShowDialog();

      if (!fm.p_result)
      {
        Log.Instance.LogMsg("Error closing process, aborting update process.", Log.Level.ERROR);
        fm.ClearFiles();
        fm.Dispose();
        MessageBox.Show("Error while closing process, aborting update process.", "Device update", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }

      // Clears the stop command so this same TransferForm can carry the key upgrade and then the
      // start command.
      fm.ClearFiles();

      lbl_progress.Text = "Upgrading key";
      lbl_progress.Refresh();

      bool success = fm.Upgrade340Key(key, out string msgOk, out string msgErr, out string currentKeyName);
      fm.ClearFiles();

      if (!success)
      {
        Log.Instance.LogMsg("Error Upgrade key.", Log.Level.ERROR);
        MessageBox.Show("Error when upgrading key. " + msgErr, "Upgrade key", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else
      {
        Log.Instance.LogMsg("Key Upgraded successfully.", Log.Level.INFO);
        MessageBox.Show("Key '" + currentKeyName + "' upgraded successfully", "Upgrade key", MessageBoxButtons.OK, MessageBoxIcon.Information);
      }

      // The start command runs whether the upgrade succeeded or not, so the device app is
      // restarted in either case.
      lbl_progress.Text = "Starting garralia340 app";
      lbl_progress.Refresh();

      fm.AddSystemCommandScp("/sbin/garralia280start", false);
      fm.ShowDialog();

      if (!fm.p_result)
      {
        Log.Instance.LogMsg("Error starting process, aborting update process.", Log.Level.ERROR);
        MessageBox.Show("Error starting process, aborting update process.", "Device update", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
      else
      {
        Log.Instance.LogMsg("Started process.", Log.Level.INFO);
      }

      fm.ClearFiles();
      fm.Dispose();

      lbl_progress.Text = string.Empty;
      lbl_progress.Refresh();
    }

    void btn_Close_Click(object sender, EventArgs e)
    {
      Close();
    }

    void rb_CheckedChanged(object sender, EventArgs e)
    {
      // Both radio buttons share this handler, and it fires on uncheck as well as check, so it
      // reads rb_Custom's state rather than the sender.
      if (rb_Custom.Checked)
      {
        txt_UploadIP.Enabled = true;
        txt_UploadIP.Focus();
        return;
      }

      txt_UploadIP.Enabled = false;
      rb_USB.Focus();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls from the form's resources and wires the click and CheckedChanged
    /// handlers used above.
    /// </summary>
    void InitializeComponent()
    {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(frmKeyUpload));
      rb_Custom = new RadioButton();
      rb_USB = new RadioButton();
      lbl_progress = new Label();
      txt_UploadIP = new TextBox();
      btn_Close = new Button();
      btn_UploadKey = new Button();
      SuspendLayout();

      resources.ApplyResources(rb_Custom, "rb_Custom");
      rb_Custom.Name = "rb_Custom";
      rb_Custom.UseVisualStyleBackColor = true;
      rb_Custom.CheckedChanged += rb_CheckedChanged;

      resources.ApplyResources(rb_USB, "rb_USB");
      rb_USB.Checked = true;
      rb_USB.Name = "rb_USB";
      rb_USB.TabStop = true;
      rb_USB.UseVisualStyleBackColor = true;
      rb_USB.CheckedChanged += rb_CheckedChanged;

      resources.ApplyResources(lbl_progress, "lbl_progress");
      lbl_progress.Name = "lbl_progress";

      resources.ApplyResources(txt_UploadIP, "txt_UploadIP");
      txt_UploadIP.Name = "txt_UploadIP";

      resources.ApplyResources(btn_Close, "btn_Close");
      btn_Close.Name = "btn_Close";
      btn_Close.UseVisualStyleBackColor = true;
      btn_Close.Click += btn_Close_Click;

      resources.ApplyResources(btn_UploadKey, "btn_UploadKey");
      btn_UploadKey.Name = "btn_UploadKey";
      btn_UploadKey.UseVisualStyleBackColor = true;
      btn_UploadKey.Click += btn_UploadKey_Click;

      resources.ApplyResources(this, "$this");
      AutoScaleMode = AutoScaleMode.Font;
      BackColor = Color.White;
      Controls.Add(rb_Custom);
      Controls.Add(rb_USB);
      Controls.Add(lbl_progress);
      Controls.Add(txt_UploadIP);
      Controls.Add(btn_Close);
      Controls.Add(btn_UploadKey);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "frmKeyUpload";
      ResumeLayout(false);
      PerformLayout();
    }
  }
}
