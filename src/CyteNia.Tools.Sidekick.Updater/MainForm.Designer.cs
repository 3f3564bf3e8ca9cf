namespace CyteNia.Tools.Sidekick.Updater
{
    partial class MainForm
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblCurrentVerValue = new System.Windows.Forms.Label();
            this.lblCurrentVer = new System.Windows.Forms.Label();
            this.lblInstalledVerValue = new System.Windows.Forms.Label();
            this.lblInstalledVer = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblProgressBar = new System.Windows.Forms.Label();
            this.btnCheckUpdates = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblCurrentVerValue);
            this.groupBox1.Controls.Add(this.lblCurrentVer);
            this.groupBox1.Controls.Add(this.lblInstalledVerValue);
            this.groupBox1.Controls.Add(this.lblInstalledVer);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(15);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(384, 71);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Details";
            // 
            // lblCurrentVerValue
            // 
            this.lblCurrentVerValue.AutoSize = true;
            this.lblCurrentVerValue.Location = new System.Drawing.Point(173, 43);
            this.lblCurrentVerValue.Name = "lblCurrentVerValue";
            this.lblCurrentVerValue.Size = new System.Drawing.Size(0, 15);
            this.lblCurrentVerValue.TabIndex = 3;
            // 
            // lblCurrentVer
            // 
            this.lblCurrentVer.AutoSize = true;
            this.lblCurrentVer.Location = new System.Drawing.Point(6, 43);
            this.lblCurrentVer.Name = "lblCurrentVer";
            this.lblCurrentVer.Size = new System.Drawing.Size(91, 15);
            this.lblCurrentVer.TabIndex = 2;
            this.lblCurrentVer.Text = "Current Version:";
            // 
            // lblInstalledVerValue
            // 
            this.lblInstalledVerValue.AutoSize = true;
            this.lblInstalledVerValue.Location = new System.Drawing.Point(173, 19);
            this.lblInstalledVerValue.Name = "lblInstalledVerValue";
            this.lblInstalledVerValue.Size = new System.Drawing.Size(0, 15);
            this.lblInstalledVerValue.TabIndex = 1;
            // 
            // lblInstalledVer
            // 
            this.lblInstalledVer.AutoSize = true;
            this.lblInstalledVer.Location = new System.Drawing.Point(6, 19);
            this.lblInstalledVer.Name = "lblInstalledVer";
            this.lblInstalledVer.Size = new System.Drawing.Size(95, 15);
            this.lblInstalledVer.TabIndex = 0;
            this.lblInstalledVer.Text = "Installed Version:";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 134);
            this.progressBar.Margin = new System.Windows.Forms.Padding(15);
            this.progressBar.MarqueeAnimationSpeed = 1;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(384, 23);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 1;
            this.progressBar.Visible = false;
            // 
            // lblProgressBar
            // 
            this.lblProgressBar.AutoSize = true;
            this.lblProgressBar.Location = new System.Drawing.Point(12, 116);
            this.lblProgressBar.Name = "lblProgressBar";
            this.lblProgressBar.Size = new System.Drawing.Size(0, 15);
            this.lblProgressBar.TabIndex = 2;
            this.lblProgressBar.Visible = false;
            // 
            // btnCheckUpdates
            // 
            this.btnCheckUpdates.Location = new System.Drawing.Point(268, 101);
            this.btnCheckUpdates.Margin = new System.Windows.Forms.Padding(15);
            this.btnCheckUpdates.Name = "btnCheckUpdates";
            this.btnCheckUpdates.Size = new System.Drawing.Size(128, 23);
            this.btnCheckUpdates.TabIndex = 3;
            this.btnCheckUpdates.Text = "Check for updates";
            this.btnCheckUpdates.UseVisualStyleBackColor = true;
            this.btnCheckUpdates.Click += new System.EventHandler(this.btnCheckUpdates_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(408, 169);
            this.Controls.Add(this.btnCheckUpdates);
            this.Controls.Add(this.lblProgressBar);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cytenia Sidekick Updater";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lblInstalledVer;
        private System.Windows.Forms.Label lblInstalledVerValue;
        private System.Windows.Forms.Label lblCurrentVer;
        private System.Windows.Forms.Label lblCurrentVerValue;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label lblProgressBar;
        private System.Windows.Forms.Button btnCheckUpdates;
    }
}
