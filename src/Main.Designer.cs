namespace TachoGOST
{
    partial class Main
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.progressBarCheckSigns = new System.Windows.Forms.ProgressBar();
            this.backgroundWorkerVerifySign = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // progressBarCheckSigns
            // 
            this.progressBarCheckSigns.Location = new System.Drawing.Point(1, 0);
            this.progressBarCheckSigns.Name = "progressBarCheckSigns";
            this.progressBarCheckSigns.Size = new System.Drawing.Size(416, 74);
            this.progressBarCheckSigns.TabIndex = 0;
            // 
            // backgroundWorkerVerifySign
            // 
            this.backgroundWorkerVerifySign.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerVerifySign_DoWork);
            this.backgroundWorkerVerifySign.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerVerifySign_RunWorkerCompleted);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(420, 75);
            this.Controls.Add(this.progressBarCheckSigns);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(420, 75);
            this.MinimumSize = new System.Drawing.Size(420, 75);
            this.Name = "Main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TachoGOST";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.ProgressBar progressBarCheckSigns;
        private System.ComponentModel.BackgroundWorker backgroundWorkerVerifySign;
    }
}
