namespace MelviVik.License
{
    partial class LicenceForm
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
            this.lblInfo = new System.Windows.Forms.Label();
            this.lblHardwareCode = new System.Windows.Forms.Label();
            this.txtHardwareCode = new System.Windows.Forms.TextBox();
            this.lblSerial = new System.Windows.Forms.Label();
            this.txtSerial = new System.Windows.Forms.TextBox();
            this.lblUpdateLicence = new System.Windows.Forms.Label();
            this.txtUpdateLicence = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.lblCompany = new System.Windows.Forms.Label();
            this.txtCompany = new System.Windows.Forms.TextBox();
            this.lblLanguage = new System.Windows.Forms.Label();
            this.cbLanguage = new System.Windows.Forms.ComboBox();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(12, 9);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(400, 32);
            this.lblInfo.Text = "No valid update licence was found. Enter your licence data or import a licence file.";
            // 
            // lblHardwareCode
            // 
            this.lblHardwareCode.Location = new System.Drawing.Point(12, 50);
            this.lblHardwareCode.Name = "lblHardwareCode";
            this.lblHardwareCode.Size = new System.Drawing.Size(130, 20);
            this.lblHardwareCode.Text = "Hardware code";
            // 
            // txtHardwareCode
            // 
            this.txtHardwareCode.Location = new System.Drawing.Point(150, 47);
            this.txtHardwareCode.Name = "txtHardwareCode";
            this.txtHardwareCode.ReadOnly = true;
            this.txtHardwareCode.Size = new System.Drawing.Size(262, 20);
            // 
            // lblSerial
            // 
            this.lblSerial.Location = new System.Drawing.Point(12, 80);
            this.lblSerial.Name = "lblSerial";
            this.lblSerial.Size = new System.Drawing.Size(130, 20);
            this.lblSerial.Text = "Serial number";
            // 
            // txtSerial
            // 
            this.txtSerial.Location = new System.Drawing.Point(150, 77);
            this.txtSerial.Name = "txtSerial";
            this.txtSerial.Size = new System.Drawing.Size(262, 20);
            this.txtSerial.TabIndex = 0;
            // 
            // lblUpdateLicence
            // 
            this.lblUpdateLicence.Location = new System.Drawing.Point(12, 110);
            this.lblUpdateLicence.Name = "lblUpdateLicence";
            this.lblUpdateLicence.Size = new System.Drawing.Size(130, 20);
            this.lblUpdateLicence.Text = "Update licence";
            // 
            // txtUpdateLicence
            // 
            this.txtUpdateLicence.Location = new System.Drawing.Point(150, 107);
            this.txtUpdateLicence.Name = "txtUpdateLicence";
            this.txtUpdateLicence.Size = new System.Drawing.Size(262, 20);
            this.txtUpdateLicence.TabIndex = 1;
            // 
            // lblUsername
            // 
            this.lblUsername.Location = new System.Drawing.Point(12, 140);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(130, 20);
            this.lblUsername.Text = "User name";
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(150, 137);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(262, 20);
            this.txtUsername.TabIndex = 2;
            // 
            // lblCompany
            // 
            this.lblCompany.Location = new System.Drawing.Point(12, 170);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new System.Drawing.Size(130, 20);
            this.lblCompany.Text = "Company";
            // 
            // txtCompany
            // 
            this.txtCompany.Location = new System.Drawing.Point(150, 167);
            this.txtCompany.Name = "txtCompany";
            this.txtCompany.Size = new System.Drawing.Size(262, 20);
            this.txtCompany.TabIndex = 3;
            // 
            // lblLanguage
            // 
            this.lblLanguage.Location = new System.Drawing.Point(12, 200);
            this.lblLanguage.Name = "lblLanguage";
            this.lblLanguage.Size = new System.Drawing.Size(130, 20);
            this.lblLanguage.Text = "Language";
            this.lblLanguage.Visible = false;
            // 
            // cbLanguage
            // 
            this.cbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLanguage.Location = new System.Drawing.Point(150, 197);
            this.cbLanguage.Name = "cbLanguage";
            this.cbLanguage.Size = new System.Drawing.Size(262, 21);
            this.cbLanguage.TabIndex = 4;
            this.cbLanguage.Visible = false;
            this.cbLanguage.Enabled = false;
            this.cbLanguage.SelectedIndexChanged += new System.EventHandler(this.cbLanguage_SelectedIndexChanged);
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(12, 235);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(100, 25);
            this.btnImport.TabIndex = 5;
            this.btnImport.Text = "Import...";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(226, 235);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(90, 25);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(322, 235);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(90, 25);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            // 
            // LicenceForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(424, 272);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblInfo, this.lblHardwareCode, this.txtHardwareCode, this.lblSerial, this.txtSerial,
                this.lblUpdateLicence, this.txtUpdateLicence, this.lblUsername, this.txtUsername,
                this.lblCompany, this.txtCompany, this.lblLanguage, this.cbLanguage,
                this.btnImport, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Licence";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblHardwareCode;
        private System.Windows.Forms.TextBox txtHardwareCode;
        private System.Windows.Forms.Label lblSerial;
        private System.Windows.Forms.TextBox txtSerial;
        private System.Windows.Forms.Label lblUpdateLicence;
        private System.Windows.Forms.TextBox txtUpdateLicence;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.TextBox txtUsername;
        private System.Windows.Forms.Label lblCompany;
        private System.Windows.Forms.TextBox txtCompany;
        private System.Windows.Forms.Label lblLanguage;
        private System.Windows.Forms.ComboBox cbLanguage;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
