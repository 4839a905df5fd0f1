namespace JaldaRel.OutlookFoldersBackup
{
  partial class AeroToolbar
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
      this.SuspendLayout();
      // 
      // AeroToolbar
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Name = "AeroToolbar";
      this.Size = new System.Drawing.Size(156, 30);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AeroToolbar_MouseDown);
      this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.AeroToolbar_MouseMove);
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AeroToolbar_MouseUp);
      this.ResumeLayout(false);
    }
  }
}
