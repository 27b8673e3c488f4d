namespace MelviVik.GARRALIADevice
{
    partial class GARRALIADeviceUserControl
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

        private void InitializeComponent()
        {
            this.lbl_Device = new System.Windows.Forms.Label();
            this.rb_Default = new System.Windows.Forms.RadioButton();
            this.rb_Custom = new System.Windows.Forms.RadioButton();
            this.txt_IpAddress = new System.Windows.Forms.TextBox();
            this.chk_ForceUpdate = new System.Windows.Forms.CheckBox();
            this.pnl_Update = new System.Windows.Forms.Panel();
            this.pnl_Bottom = new System.Windows.Forms.Panel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lbl_UpdateStatus = new System.Windows.Forms.Label();
            this.pnl_Bottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbl_Device
            // 
            this.lbl_Device.Location = new System.Drawing.Point(3, 3);
            this.lbl_Device.Name = "lbl_Device";
            this.lbl_Device.Size = new System.Drawing.Size(454, 20);
            this.lbl_Device.Text = "No instrument found.";
            // 
            // rb_Default
            // 
            this.rb_Default.Checked = true;
            this.rb_Default.Location = new System.Drawing.Point(3, 26);
            this.rb_Default.Name = "rb_Default";
            this.rb_Default.Size = new System.Drawing.Size(120, 22);
            this.rb_Default.TabIndex = 0;
            this.rb_Default.TabStop = true;
            this.rb_Default.Text = "Default address";
            // 
            // rb_Custom
            // 
            this.rb_Custom.Location = new System.Drawing.Point(129, 26);
            this.rb_Custom.Name = "rb_Custom";
            this.rb_Custom.Size = new System.Drawing.Size(120, 22);
            this.rb_Custom.TabIndex = 1;
            this.rb_Custom.Text = "Custom address";
            this.rb_Custom.CheckedChanged += new System.EventHandler(this.rb_Custom_CheckedChanged);
            // 
            // txt_IpAddress
            // 
            this.txt_IpAddress.Enabled = false;
            this.txt_IpAddress.Location = new System.Drawing.Point(255, 26);
            this.txt_IpAddress.Name = "txt_IpAddress";
            this.txt_IpAddress.Size = new System.Drawing.Size(120, 22);
            this.txt_IpAddress.TabIndex = 2;
            // 
            // chk_ForceUpdate
            // 
            this.chk_ForceUpdate.Location = new System.Drawing.Point(3, 52);
            this.chk_ForceUpdate.Name = "chk_ForceUpdate";
            this.chk_ForceUpdate.Size = new System.Drawing.Size(150, 22);
            this.chk_ForceUpdate.TabIndex = 3;
            this.chk_ForceUpdate.Text = "Force update";
            this.chk_ForceUpdate.CheckedChanged += new System.EventHandler(this.chk_ForceUpdate_CheckedChanged);
            // 
            // pnl_Update
            // 
            this.pnl_Update.Location = new System.Drawing.Point(3, 78);
            this.pnl_Update.Name = "pnl_Update";
            this.pnl_Update.Size = new System.Drawing.Size(454, 44);
            this.pnl_Update.TabIndex = 4;
            // 
            // pnl_Bottom
            // 
            this.pnl_Bottom.Controls.Add(this.progressBar);
            this.pnl_Bottom.Controls.Add(this.lbl_UpdateStatus);
            this.pnl_Bottom.Location = new System.Drawing.Point(3, 126);
            this.pnl_Bottom.Name = "pnl_Bottom";
            this.pnl_Bottom.Size = new System.Drawing.Size(454, 84);
            this.pnl_Bottom.TabIndex = 5;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(0, 0);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(454, 20);
            // 
            // lbl_UpdateStatus
            // 
            this.lbl_UpdateStatus.Location = new System.Drawing.Point(0, 24);
            this.lbl_UpdateStatus.Name = "lbl_UpdateStatus";
            this.lbl_UpdateStatus.Size = new System.Drawing.Size(454, 60);
            // 
            // GARRALIADeviceUserControl
            // 
            this.Controls.Add(this.lbl_Device);
            this.Controls.Add(this.rb_Default);
            this.Controls.Add(this.rb_Custom);
            this.Controls.Add(this.txt_IpAddress);
            this.Controls.Add(this.chk_ForceUpdate);
            this.Controls.Add(this.pnl_Update);
            this.Controls.Add(this.pnl_Bottom);
            this.Name = "GARRALIADeviceUserControl";
            this.Size = new System.Drawing.Size(460, 214);
            this.pnl_Bottom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lbl_Device;
        private System.Windows.Forms.RadioButton rb_Default;
        private System.Windows.Forms.RadioButton rb_Custom;
        private System.Windows.Forms.TextBox txt_IpAddress;
        private System.Windows.Forms.CheckBox chk_ForceUpdate;
        private System.Windows.Forms.Panel pnl_Update;
        private System.Windows.Forms.Panel pnl_Bottom;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lbl_UpdateStatus;
    }
}
