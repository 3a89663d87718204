namespace FixJavaFilePolicy
{
    partial class frmMain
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnFix = new System.Windows.Forms.Button();
            this.txtLicenza = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnFix
            // 
            this.btnFix.Location = new System.Drawing.Point(22, 19);
            this.btnFix.Name = "btnFix";
            this.btnFix.Size = new System.Drawing.Size(75, 23);
            this.btnFix.TabIndex = 0;
            this.btnFix.Text = "Fix";
            this.btnFix.UseVisualStyleBackColor = true;
            this.btnFix.Click += new System.EventHandler(this.btnFix_Click);
            // 
            // txtLicenza
            // 
            this.txtLicenza.Location = new System.Drawing.Point(103, 21);
            this.txtLicenza.Name = "txtLicenza";
            this.txtLicenza.Size = new System.Drawing.Size(100, 20);
            this.txtLicenza.TabIndex = 1;
            this.txtLicenza.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtLicenza_KeyDown);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(224, 61);
            this.Controls.Add(this.txtLicenza);
            this.Controls.Add(this.btnFix);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMain";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FixJavaFilePolicy";
            this.Shown += new System.EventHandler(this.frm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnFix;
        private System.Windows.Forms.TextBox txtLicenza;
    }
}
