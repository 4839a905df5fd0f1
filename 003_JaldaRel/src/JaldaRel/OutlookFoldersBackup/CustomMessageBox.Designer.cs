namespace JaldaRel.OutlookFoldersBackup
{
  partial class CustomMessageBox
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CustomMessageBox));
      this.pictureBox1 = new System.Windows.Forms.PictureBox();
      this.TextLabel = new System.Windows.Forms.Label();
      this.NoButton = new System.Windows.Forms.Button();
      this.YesButton = new System.Windows.Forms.Button();
      this.panel1 = new System.Windows.Forms.Panel();
      this.RememberCheckBox = new System.Windows.Forms.CheckBox();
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
      // TextLabel
      // 
      this.TextLabel.AutoSize = true;
      this.TextLabel.Location = new System.Drawing.Point(82, 36);
      this.TextLabel.Name = "TextLabel";
      this.TextLabel.Size = new System.Drawing.Size(35, 13);
      this.TextLabel.TabIndex = 1;
      this.TextLabel.Text = "label1";
      // 
      // NoButton
      // 
      this.NoButton.Location = new System.Drawing.Point(332, 124);
      this.NoButton.Name = "NoButton";
      this.NoButton.Size = new System.Drawing.Size(92, 23);
      this.NoButton.TabIndex = 2;
      this.NoButton.Text = "button1";
      this.NoButton.UseVisualStyleBackColor = true;
      this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
      // 
      // YesButton
      // 
      this.YesButton.Location = new System.Drawing.Point(234, 124);
      this.YesButton.Name = "YesButton";
      this.YesButton.Size = new System.Drawing.Size(92, 23);
      this.YesButton.TabIndex = 2;
      this.YesButton.Text = "button1";
      this.YesButton.UseVisualStyleBackColor = true;
      this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
      // 
      // panel1
      // 
      this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.panel1.Controls.Add(this.RememberCheckBox);
      this.panel1.Controls.Add(this.TextLabel);
      this.panel1.Controls.Add(this.pictureBox1);
      this.panel1.Location = new System.Drawing.Point(-11, 0);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(451, 109);
      this.panel1.TabIndex = 3;
      // 
      // RememberCheckBox
      // 
      this.RememberCheckBox.AutoSize = true;
      this.RememberCheckBox.Location = new System.Drawing.Point(25, 82);
      this.RememberCheckBox.Name = "RememberCheckBox";
      this.RememberCheckBox.Size = new System.Drawing.Size(80, 17);
      this.RememberCheckBox.TabIndex = 2;
      this.RememberCheckBox.Text = "checkBox1";
      this.RememberCheckBox.UseVisualStyleBackColor = true;
      // 
      // CustomMessageBox
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(436, 159);
      this.ControlBox = false;
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.YesButton);
      this.Controls.Add(this.NoButton);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "CustomMessageBox";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "CustomMessageBox";
      this.Load += new System.EventHandler(this.CustomMessageBox_Load);
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.Label TextLabel;
    private System.Windows.Forms.Button NoButton;
    private System.Windows.Forms.Button YesButton;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.CheckBox RememberCheckBox;
  }
}
