namespace MelviVik
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuSensor = new System.Windows.Forms.ToolStripMenuItem();
            this.menuUpdateSensor = new System.Windows.Forms.ToolStripMenuItem();
            this.menuUpdateSensorAdvanced = new System.Windows.Forms.ToolStripMenuItem();
            this.mnu_UploadKey = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtbLog
            // 
            this.rtbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbLog.Name = "rtbLog";
            this.rtbLog.ReadOnly = true;
            this.rtbLog.TabIndex = 0;
            // 
            // lblStatus
            // 
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(584, 20);
            this.lblStatus.TabIndex = 1;
            // 
            // progressBar
            // 
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(584, 23);
            this.progressBar.TabIndex = 2;
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuSensor,
            this.mnu_UploadKey});
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.TabIndex = 3;
            // 
            // menuSensor
            // 
            this.menuSensor.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuUpdateSensor,
            this.menuUpdateSensorAdvanced});
            this.menuSensor.Name = "menuSensor";
            this.menuSensor.Text = "Sensor";
            // 
            // menuUpdateSensor
            // 
            this.menuUpdateSensor.Name = "menuUpdateSensor";
            this.menuUpdateSensor.Text = "Update sensor";
            this.menuUpdateSensor.Click += new System.EventHandler(this.menuUpdateSensor_Click);
            // 
            // menuUpdateSensorAdvanced
            // 
            this.menuUpdateSensorAdvanced.Name = "menuUpdateSensorAdvanced";
            this.menuUpdateSensorAdvanced.Text = "Update sensor (advanced)";
            this.menuUpdateSensorAdvanced.Click += new System.EventHandler(this.menuUpdateSensorAdvanced_Click);
            // 
            // mnu_UploadKey
            // 
            this.mnu_UploadKey.Name = "mnu_UploadKey";
            this.mnu_UploadKey.Text = "Upload key...";
            this.mnu_UploadKey.Click += new System.EventHandler(this.mnu_UploadKey_Click);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.rtbLog);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GARRALIA Dynamic Update";
            this.menuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RichTextBox rtbLog;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuSensor;
        private System.Windows.Forms.ToolStripMenuItem menuUpdateSensor;
        private System.Windows.Forms.ToolStripMenuItem menuUpdateSensorAdvanced;
        private System.Windows.Forms.ToolStripMenuItem mnu_UploadKey;
    }
}
