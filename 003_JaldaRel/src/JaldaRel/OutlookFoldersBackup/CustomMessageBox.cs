/*
 * Asks before a restore whether to back up first. It can store the answer in the backup/restore
 * settings so later calls skip the dialog. Load fills all captions from Language.
 */
using System;
using System.Windows.Forms;
using JaldaRel.Utils;

namespace JaldaRel.OutlookFoldersBackup
{
  public partial class CustomMessageBox : Form
  {
    public CustomMessageBox()
    {
      InitializeComponent();
    }

    private void CustomMessageBox_Load(object sender, EventArgs e)
    {
      try
      {
        this.Icon = Properties.Resources.MainIcon;
        // The title comes from the BackupRestore section and the other captions from the section
        // named after the form's Name; a missing key gives null, and failures are only logged.
        this.Text = Language.GetText("BackupRestore", "backupbeforerestoretitle");

        TextLabel.Text = Language.GetText(this.Name, "TextLabel");
        YesButton.Text = Language.GetText(this.Name, "YesButton");
        NoButton.Text = Language.GetText(this.Name, "NoButton");
        RememberCheckBox.Text = Language.GetText(this.Name, "RememberCheckBox");
      }
      catch (Exception ex)
      {
        Logs.Log(ex);
      }
    }

    public static bool ShowMessageBox()
    {
      // When asking is switched off, the stored choice is returned without showing anything.
      if (!BackupRestoreSettings.Settings.AskToBackupBeforeRestore)
      {
        if (BackupRestoreSettings.Settings.BackupBeforeRestore)
        {
          return true;
        }

        return false;
      }

      bool backup;

      var remberDialog = new CustomMessageBox();
      // Yes gives true; No and any other result give false.
      if (remberDialog.ShowDialog() == DialogResult.Yes)
      {
        backup = true;
      }
      else
      {
        backup = false;
      }

      // Remembering stores the answer, turns asking off and saves, so the next call takes the
      // early return above.
      if (remberDialog.RememberCheckBox.Checked)
      {
        BackupRestoreSettings.Settings.AskToBackupBeforeRestore = false;
        BackupRestoreSettings.Settings.BackupBeforeRestore = backup;
        BackupRestoreSettings.Save();
      }
      remberDialog.Dispose();

      return backup;
    }

    private void NoButton_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.No;
      this.Close();
    }

    private void YesButton_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Yes;
      this.Close();
    }
  }
}
