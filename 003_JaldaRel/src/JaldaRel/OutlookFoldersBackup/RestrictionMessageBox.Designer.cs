using System;
using Microsoft.Win32;
using JaldaRel.Utils;

namespace JaldaRel.OutlookFoldersBackup
{
    public class RestrictionMessageBox : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label TextLabel;
        private System.Windows.Forms.Button RemoveButton;
        private System.Windows.Forms.Button PurchaseButton;
        private System.Windows.Forms.Button CloseButton;

        public enum RestricDialogResult
        {
            OK,
            Cancel,
            Purchase
        }
        public static RestricDialogResult ShowDialog(string Title
            , string Text
            , string OKButtonText = null
            , string CancelButtonText = null
            , string PurchaseButtonText = null)
        {
            RestrictionMessageBox dlg = new RestrictionMessageBox();
            dlg.Text = Title;
            dlg.TextLabel.Text = Text;
            if (String.IsNullOrEmpty(OKButtonText)) 
                dlg.RemoveButton.Visible = false; 
            else 
                dlg.RemoveButton.Text = OKButtonText;
            if (String.IsNullOrEmpty(PurchaseButtonText)) 
                dlg.PurchaseButton.Visible = false; 
            else 
                dlg.PurchaseButton.Text = PurchaseButtonText;
            if(String.IsNullOrEmpty(CancelButtonText)) 
                dlg.CloseButton.Visible = false; 
            else 
                dlg.CloseButton.Text = CancelButtonText;
            var cr = dlg.ShowDialog();
            if (cr == System.Windows.Forms.DialogResult.Abort)
            {
                try
                {
                    System.Diagnostics.Process.Start(BackupRestore.PurchaseLink);
                }
                catch (Exception ex) { Logs.Log(ex); }
                return RestricDialogResult.Purchase;
            }
            else if (cr == System.Windows.Forms.DialogResult.Yes)
                return RestricDialogResult.OK;
            else 
                return RestricDialogResult.Cancel;
        }
        public RestrictionMessageBox()
        {
            InitializeComponent();
        }

        private void RestrictionMessageBox_Load(object sender, EventArgs e)
        {
            try
            {
                this.Icon = JaldaRel.OutlookFoldersBackup.Properties.Resources.MainIcon;
            }
            catch (Exception ex) { Logs.Log(ex); }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.No;
            Close();
        }

        private void RemoveButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Yes;
            Close();
        }

        private void PurchaseButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Abort;
            Close();
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RestrictionMessageBox));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.TextLabel = new System.Windows.Forms.Label();
            this.RemoveButton = new System.Windows.Forms.Button();
            this.PurchaseButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(25, 17);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 50);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel1.Controls.Add(this.TextLabel);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(-11, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(455, 109);
            this.panel1.TabIndex = 6;
            // 
            // TextLabel
            // 
            this.TextLabel.Location = new System.Drawing.Point(82, 20);
            this.TextLabel.Name = "TextLabel";
            this.TextLabel.Size = new System.Drawing.Size(359, 79);
            this.TextLabel.TabIndex = 1;
            this.TextLabel.Text = "label1";
            // 
            // RemoveButton
            // 
            this.RemoveButton.Location = new System.Drawing.Point(142, 124);
            this.RemoveButton.Name = "RemoveButton";
            this.RemoveButton.Size = new System.Drawing.Size(92, 23);
            this.RemoveButton.TabIndex = 5;
            this.RemoveButton.Text = "button1";
            this.RemoveButton.UseVisualStyleBackColor = true;
            this.RemoveButton.Click += new System.EventHandler(this.RemoveButton_Click);
            // 
            // PurchaseButton
            // 
            this.PurchaseButton.Location = new System.Drawing.Point(240, 124);
            this.PurchaseButton.Name = "PurchaseButton";
            this.PurchaseButton.Size = new System.Drawing.Size(92, 23);
            this.PurchaseButton.TabIndex = 4;
            this.PurchaseButton.Text = "button1";
            this.PurchaseButton.UseVisualStyleBackColor = true;
            this.PurchaseButton.Click += new System.EventHandler(this.PurchaseButton_Click);
            // 
            // CloseButton
            // 
            this.CloseButton.Location = new System.Drawing.Point(338, 124);
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.Size = new System.Drawing.Size(92, 23);
            this.CloseButton.TabIndex = 4;
            this.CloseButton.Text = "button1";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // RestrictionMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(436, 159);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.RemoveButton);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.PurchaseButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "RestrictionMessageBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RestrictionMessageBox";
            this.Load += new System.EventHandler(this.RestrictionMessageBox_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
