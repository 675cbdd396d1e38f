namespace LiveUpdate
{
    partial class frmMain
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
            this.prob1 = new System.Windows.Forms.ProgressBar();
            this.lblPercent = new System.Windows.Forms.Label();
            this.pan2 = new System.Windows.Forms.Panel();
            this.btnCancel2 = new System.Windows.Forms.Button();
            this.pan1 = new System.Windows.Forms.Panel();
            this.lblInfo = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pan3 = new System.Windows.Forms.Panel();
            this.btnStartMain = new System.Windows.Forms.Button();
            this.lblInfo2 = new System.Windows.Forms.Label();
            this.pan2.SuspendLayout();
            this.pan1.SuspendLayout();
            this.pan3.SuspendLayout();
            this.SuspendLayout();
            // 
            // prob1
            // 
            this.prob1.Location = new System.Drawing.Point(12, 19);
            this.prob1.Name = "prob1";
            this.prob1.Size = new System.Drawing.Size(408, 10);
            this.prob1.TabIndex = 0;
            // 
            // lblPercent
            // 
            this.lblPercent.AutoSize = true;
            this.lblPercent.Location = new System.Drawing.Point(437, 19);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(0, 12);
            this.lblPercent.TabIndex = 1;
            // 
            // pan2
            // 
            this.pan2.Controls.Add(this.btnCancel2);
            this.pan2.Controls.Add(this.prob1);
            this.pan2.Controls.Add(this.lblPercent);
            this.pan2.Location = new System.Drawing.Point(20, 18);
            this.pan2.Name = "pan2";
            this.pan2.Size = new System.Drawing.Size(463, 75);
            this.pan2.TabIndex = 2;
            this.pan2.Visible = false;
            // 
            // btnCancel2
            // 
            this.btnCancel2.Location = new System.Drawing.Point(193, 45);
            this.btnCancel2.Name = "btnCancel2";
            this.btnCancel2.Size = new System.Drawing.Size(75, 23);
            this.btnCancel2.TabIndex = 2;
            this.btnCancel2.Text = "";
            this.btnCancel2.UseVisualStyleBackColor = true;
            this.btnCancel2.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pan1
            // 
            this.pan1.Controls.Add(this.lblInfo);
            this.pan1.Controls.Add(this.btnUpdate);
            this.pan1.Controls.Add(this.btnCancel);
            this.pan1.Location = new System.Drawing.Point(20, 20);
            this.pan1.Name = "pan1";
            this.pan1.Size = new System.Drawing.Size(439, 82);
            this.pan1.TabIndex = 3;
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(161, 16);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(149, 12);
            this.lblInfo.TabIndex = 2;
            this.lblInfo.Text = "";
            // 
            // btnUpdate
            // 
            this.btnUpdate.Enabled = false;
            this.btnUpdate.Location = new System.Drawing.Point(139, 43);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(75, 23);
            this.btnUpdate.TabIndex = 1;
            this.btnUpdate.Text = "";
            this.btnUpdate.UseVisualStyleBackColor = true;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(249, 43);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pan3
            // 
            this.pan3.Controls.Add(this.btnStartMain);
            this.pan3.Controls.Add(this.lblInfo2);
            this.pan3.Location = new System.Drawing.Point(116, 20);
            this.pan3.Name = "pan3";
            this.pan3.Size = new System.Drawing.Size(283, 100);
            this.pan3.TabIndex = 4;
            this.pan3.Visible = false;
            // 
            // btnStartMain
            // 
            this.btnStartMain.Location = new System.Drawing.Point(69, 62);
            this.btnStartMain.Name = "btnStartMain";
            this.btnStartMain.Size = new System.Drawing.Size(75, 23);
            this.btnStartMain.TabIndex = 1;
            this.btnStartMain.Text = "";
            this.btnStartMain.UseVisualStyleBackColor = true;
            this.btnStartMain.Visible = false;
            this.btnStartMain.Click += new System.EventHandler(this.btnStartMain_Click);
            // 
            // lblInfo2
            // 
            this.lblInfo2.AutoSize = true;
            this.lblInfo2.Location = new System.Drawing.Point(39, 34);
            this.lblInfo2.Name = "lblInfo2";
            this.lblInfo2.Size = new System.Drawing.Size(137, 12);
            this.lblInfo2.TabIndex = 0;
            this.lblInfo2.Text = "";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(494, 121);
            this.Controls.Add(this.pan3);
            this.Controls.Add(this.pan1);
            this.Controls.Add(this.pan2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.pan2.ResumeLayout(false);
            this.pan2.PerformLayout();
            this.pan1.ResumeLayout(false);
            this.pan1.PerformLayout();
            this.pan3.ResumeLayout(false);
            this.pan3.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ProgressBar prob1;
        private System.Windows.Forms.Label lblPercent;
        private System.Windows.Forms.Panel pan2;
        private System.Windows.Forms.Panel pan1;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel pan3;
        private System.Windows.Forms.Button btnStartMain;
        private System.Windows.Forms.Label lblInfo2;
        private System.Windows.Forms.Button btnCancel2;
    }
}
