namespace MelviVik.TALLALIN
{
    partial class OnlineMode
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OnlineMode));
            this.btn_UpdateDevice = new System.Windows.Forms.Button();
            this.btn_WebserviceKey = new System.Windows.Forms.Button();
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // btn_UpdateDevice
            // 
            resources.ApplyResources(this.btn_UpdateDevice, "btn_UpdateDevice");
            this.btn_UpdateDevice.Name = "btn_UpdateDevice";
            this.btn_UpdateDevice.UseVisualStyleBackColor = true;
            this.btn_UpdateDevice.Click += new System.EventHandler(this.btn_UpdateDevice_Click);
            this.btn_UpdateDevice.MouseHover += new System.EventHandler(this.btn_UpdateDevice_MouseHover);
            // 
            // btn_WebserviceKey
            // 
            resources.ApplyResources(this.btn_WebserviceKey, "btn_WebserviceKey");
            this.btn_WebserviceKey.Name = "btn_WebserviceKey";
            this.btn_WebserviceKey.UseVisualStyleBackColor = true;
            this.btn_WebserviceKey.Click += new System.EventHandler(this.btn_WebserviceKey_Click);
            // 
            // OnlineMode
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_WebserviceKey);
            this.Controls.Add(this.btn_UpdateDevice);
            this.Name = "OnlineMode";
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button btn_UpdateDevice;
        private System.Windows.Forms.Button btn_WebserviceKey;
        private System.ComponentModel.BackgroundWorker worker;
    }
}
