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
            this.button1 = new System.Windows.Forms.Button();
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
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // OnlineMode
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btn_UpdateDevice);
            this.Name = "OnlineMode";
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Button btn_UpdateDevice;
        private System.Windows.Forms.Button button1;
        private System.ComponentModel.BackgroundWorker worker;
    }
}
