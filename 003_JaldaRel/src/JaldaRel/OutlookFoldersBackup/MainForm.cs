/*
 * Runs one modal window with two tabs: a list of folder backups to restore, copy or open, and the
 * backup options. ShowRestoreDialog and ShowOptionsDialog set up the window, block in ShowDialog,
 * and afterwards rethrow any exception a button handler stored in _innerException. The restore
 * dialog returns the FolderBackupInfo that the Restore or Copy button put in _restoreInfo, or null
 * when the window is just closed. The list is filled through StartLoadingList, AppendFoldersList
 * and DoneLoadingList, which move calls from other threads onto the UI thread with Invoke and keep
 * a "searching" row last until loading ends. The _appending and _closing flags let closing the
 * form wait for an append in progress.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using JaldaRel.Utils;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using JaldaRel.OutlookFoldersBackup.Properties;
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace JaldaRel.OutlookFoldersBackup
{
    /// <summary>
    /// The same form serves as the restore dialog (first tab) and the options dialog (second tab);
    /// the Show*Dialog method that is called picks the title and, for options, the tab.
    /// </summary>
    internal class MainForm : Form

    {
        public MainForm()
        {
            InitializeComponent();
            // Places panel1 at the top edge of the tab control, after InitializeComponent has
            // applied the resource layout.
            panel1.Top = tabControl1.Top;
            this.Icon = Resources.MainIcon;
            
            panel1.Top = tabControl1.Top;

            // Group keys are fixed strings or DayOfWeek names, so GetGroup can look a group up
            // with BackupCreationTime.DayOfWeek.ToString(). Only the header texts of the non-day
            // groups are localized.
            RestoreListView.Groups.Add(new ListViewGroup("TODAY", Language.GetText(this.Name, "today")));
            RestoreListView.Groups.Add(new ListViewGroup(DayOfWeek.Monday.ToString(), DayOfWeek.Monday.ToString()));
            RestoreListView.Groups.Add(new ListViewGroup(DayOfWeek.Tuesday.ToString(), DayOfWeek.Tuesday.ToString()));
            RestoreListView.Groups.Add(new ListViewGroup(DayOfWeek.Wednesday.ToString(), DayOfWeek.Wednesday.ToString()));
            RestoreListView.Groups.Add(new ListViewGroup(DayOfWeek.Thursday.ToString(), DayOfWeek.Thursday.ToString()));
            RestoreListView.Groups.Add(new ListViewGroup(DayOfWeek.Friday.ToString(), DayOfWeek.Friday.ToString()));
            RestoreListView.Groups.Add(new ListViewGroup(DayOfWeek.Saturday.ToString(), DayOfWeek.Saturday.ToString()));
            RestoreListView.Groups.Add(new ListViewGroup(DayOfWeek.Sunday.ToString(), DayOfWeek.Sunday.ToString()));
            RestoreListView.Groups.Add(new ListViewGroup("LASTWEEK", Language.GetText(this.Name, "lastweek")));
            RestoreListView.Groups.Add(new ListViewGroup("LASTMONTH", Language.GetText(this.Name, "lastmonth")));            
            RestoreListView.Groups.Add(new ListViewGroup("OLDER", Language.GetText(this.Name, "older")));

            label9.Text = Language.GetText(this.Name, "label9");
            HelpRestoreButton.Text = Language.GetText(this.Name, "HelpRestoreButton");
            CopyButton.Text = Language.GetText(this.Name, "CopyButton");
            RestoreButton.Text = Language.GetText(this.Name, "RestoreButton");
            CloseRestoreButton.Text = Language.GetText(this.Name, "CloseRestoreButton");

            

            label1.Text = Language.GetText(this.Name, "label1");
            label2.Text = Language.GetText(this.Name, "label2");
            StoreAsHiddenCheckBox.Text = Language.GetText(this.Name, "StoreAsHiddenCheckBox");
            label4.Text = Language.GetText(this.Name, "label4");
            label3.Text = Language.GetText(this.Name, "label3");
            OpenFolderCheckBox.Text = Language.GetText(this.Name, "OpenFolderCheckBox");
            HelpOptionsButton.Text = Language.GetText(this.Name, "HelpOptionsButton");
            OKButton.Text = Language.GetText(this.Name, "OKButton");
            label6.Text = Language.GetText(this.Name, "label6");
            label7.Text = Language.GetText(this.Name, "label7");
            ShowNotificationsCheckBox.Text = Language.GetText(this.Name, "ShowNotificationsCheckBox");
            CloseButton.Text = Language.GetText(this.Name, "CloseButton");
            OpenPSTButton.Text = Language.GetText(this.Name, "OpenPSTButton");
            OpenPSTLocationButton.Text = Language.GetText(this.Name, "OpenPSTLocationButton");

            RestoreListView.Columns[0].Text = Language.GetText(this.Name, "columnHeader1");
            RestoreListView.Columns[1].Text = Language.GetText(this.Name, "columnHeader2");
            RestoreListView.Columns[2].Text = Language.GetText(this.Name, "columnHeader3");
            RestoreListView.Columns[3].Text = Language.GetText(this.Name, "columnHeader4");

            // The localized text may mark the clickable part as <link>...</link>; the tags are
            // removed and only that part becomes the link. With "Buy <link>now</link>!", m.Index
            // is 4 and the group is "now", so the label shows "Buy now!" with LinkArea(4, 3). The
            // index still fits after the replace because nothing before the match changes. Without
            // tags, the whole text is the link.
            var txt = Language.GetText(this.Name, "linkLabel1");
            var lre = "<link>(.*)?</link>";

            int start = 0, len = txt.Length;

            if (Regex.IsMatch(txt, lre))
            {
                Match m = Regex.Match(txt, lre);
                start = m.Index;
                len = m.Groups[1].Length;
                txt = Regex.Replace(txt, lre, m.Groups[1].Value);
            }

            linkLabel1.Text = txt;
            linkLabel1.LinkArea = new LinkArea(start, len);            

            // In restricted mode every option control is disabled, so the options tab becomes
            // read-only, and the link label is shown instead.
            if (BackupRestore.Mode == BackupRestore.RunModes.Restricted)
            {
                StorePathTextBox.Enabled = false;
                BrowseButton.Enabled = false;
                StoreAsHiddenCheckBox.Enabled = false;
                BackupsNumberNumericUpDown.Enabled = false;
                TotalBackupsNumberNumericUpDown.Enabled = false;
                TotalSizeOnDiskNumericUpDown.Enabled = false;
                OpenFolderCheckBox.Enabled = false;
                ShowNotificationsCheckBox.Enabled = false;
                NotificationTimoutNumericUpDown.Enabled = false;
                linkLabel1.Visible = true;
            }







        }


        #region Dialogs

        /// <summary>
        /// Resets both result fields before showing, so a value left over from an earlier dialog is
        /// not returned. ShowDialog blocks until a handler calls Close. The result is whatever
        /// RestoreButton_Click or CopyButton_Click stored.
        /// </summary>
        public FolderBackupInfo ShowRestoreDialog()
        {
            _restoreInfo = null;
            _innerException = null;
            
            this.Text = String.Format("{0}{1}", BackupRestore.AppTitle, Language.GetText(this.Name,"RestoreTitle"));
            ShowDialog();
            
            // Handlers cannot let exceptions leave the message loop, so they store them and the
            // exception is raised here on the caller's stack once the dialog has closed.
            if (_innerException != null)
            {
                throw _innerException;
            }

            return _restoreInfo;
        }

        /// <summary>
        /// Adds one backup row and then puts the "searching" placeholder back at the end, in the
        /// same group as the new row. This relies on a placeholder already being last, as
        /// StartLoadingList or the previous append leaves it.
        /// </summary>
        public void AppendFoldersList(FolderBackupInfo BackupFolder)
        {       

            try
            {
                // _appending stays true for the whole call, which MainForm_FormClosing polls so
                // the form does not close while a row is being added.
                _appending = true;
                // Once closing has begun, further rows are dropped, so the worker does not touch a
                // form that is going away.
                if (_closing)
                {
                    return;
                }
                

                // Calls from a non-UI thread re-enter this method on the UI thread and wait for it
                // through Invoke.
                if (this.InvokeRequired)
                {
                    this.Invoke(new AppendFolderListDelegate(AppendFoldersList), BackupFolder);
                    return;
                }                

                // A null folder marks that no backups were found. The "nopst" row carries no Tag,
                // which is why RestoreListView_SelectedIndexChanged keeps the action buttons off
                // for it. While loading, it takes the place of the trailing placeholder.
                if (BackupFolder == null)
                {
                    if (_loadingList)
                        RestoreListView.Items.RemoveAt(RestoreListView.Items.Count - 1);
                    RestoreListView.Items.Add(Language.GetText(this.Name, "nopst"));
                    return;
                }


                // Removes the trailing placeholder before the real row is added.
                RestoreListView.Items.RemoveAt(RestoreListView.Items.Count - 1);

                // The first path segment is dropped, and the rest is joined back with backslashes.
                // For "\\Store\\Inbox\\Sub", split gives ["Store","Inbox","Sub"] and folderPath is
                // "Inbox\\Sub". A path with only one segment becomes an empty string.
                var split =  BackupFolder.FolderPathInPST.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);                

                string folderPath = string.Join("\\", split, 1, split.Length - 1);
                

                var ListItem = RestoreListView.Items.Add(folderPath);
                ListItem.SubItems.Add(BackupFolder.BackupCreationTime.ToLocalTime().ToString());
                // Sizes above 1 MB are shown whole and smaller ones with one decimal: 5,347,737
                // bytes is about 5.1 MB and shows "5 MB", while 524,288 bytes shows "0.5 MB".
                var MB = BackupFolder.PSTFileInfo.Length / 1024.0 / 1024.0;
                ListItem.SubItems.Add(string.Format("{0} MB", MB > 1 ? MB.ToString("0") : MB.ToString("0.0")));
                ListItem.SubItems.Add(BackupFolder.ItemsCount.ToString());
                ListItem.ToolTipText = folderPath;
                // The Tag holds the backup itself. The action buttons, the sort comparer and the
                // Restore, Copy and Open handlers all read it from there.
                ListItem.Tag = BackupFolder;
                ListItem.Group = GetGroup(BackupFolder);
                var placeholder = RestoreListView.Items.Add(Language.GetText(this.Name, "searching"));
                placeholder.Group = ListItem.Group;
                
            }


            finally
            {
                _appending =false;                
            }
        }

        

       
        

        /// <summary>
        /// Ends loading. Clearing _loadingList enables column sorting, and the trailing placeholder
        /// is removed if it is still the last row.
        /// </summary>
        public void DoneLoadingList()
        {

            if (this.InvokeRequired)
            {
                this.Invoke(new DoneLoadingListDelegate(DoneLoadingList));
                return;
            }
            _loadingList = false;
            if (RestoreListView.Items[RestoreListView.Items.Count - 1].Text == Language.GetText(this.Name, "searching"))
                RestoreListView.Items.RemoveAt(RestoreListView.Items.Count - 1);
           



        }

        

        /// <summary>
        /// Adds the placeholder row that AppendFoldersList replaces row by row.
        /// </summary>
        public void StartLoadingList()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new StartLoadingListDelegate(StartLoadingList));
                return;
            }

            RestoreListView.Items.Add(Language.GetText(this.Name, "searching"));
           
        }

        /// <summary>
        /// The count includes the placeholder and "nopst" rows as well as backup rows.
        /// </summary>
        public int FolderListCount
        {
            get
            {
                return RestoreListView.Items.Count;
            }
        }

        /// <summary>
        /// Loads the saved settings into the controls, shows the options tab modally, and rethrows
        /// any exception OKButton_Click or another handler stored.
        /// </summary>
        public void ShowOptionsDialog()
        {
            _innerException = null;

            this.SuspendLayout();           
            tabControl1.SelectedIndex = 1;

            StorePathTextBox.Text = BackupRestoreSettings.Settings.BackupsDirectory;
            StorePathTextBox.SelectionStart = StorePathTextBox.Text.Length;
            StoreAsHiddenCheckBox.Checked = BackupRestoreSettings.Settings.StoreAsHiddenFiles;
            TotalBackupsNumberNumericUpDown.Value = BackupRestoreSettings.Settings.TotalBackupFilesCount;

            // Keeps the per-folder backup count from exceeding the total count. Because the
            // handler is attached after TotalBackupsNumberNumericUpDown.Value is set, loading the
            // saved total does not fire it.
            TotalBackupsNumberNumericUpDown.ValueChanged += (s, e) =>
            {
                BackupsNumberNumericUpDown.Maximum = TotalBackupsNumberNumericUpDown.Value;
            };
            // The per-folder value is set while the old maximum still applies. Lowering Maximum on
            // the next line then clamps Value down to the total if it was larger.
            BackupsNumberNumericUpDown.Value = BackupRestoreSettings.Settings.OneFolderBackupFilesCount;
            BackupsNumberNumericUpDown.Maximum = TotalBackupsNumberNumericUpDown.Value;
            TotalSizeOnDiskNumericUpDown.Value = BackupRestoreSettings.Settings.TotalBackupFilesSize;

            OpenFolderCheckBox.Checked = BackupRestoreSettings.Settings.OpenFolderAfterRestore;
            ShowNotificationsCheckBox.Checked = BackupRestoreSettings.Settings.ShowTrayIconAndNotifications;
            NotificationTimoutNumericUpDown.Value = BackupRestoreSettings.Settings.NotificationTimout;
            this.ResumeLayout();
            
            

            this.Text = String.Format("{0}{1}", BackupRestore.AppTitle, Language.GetText(this.Name, "OptionsTitle"));
            ShowDialog();
            
         
            if (_innerException != null)
            {
                throw _innerException;
            }
        }



        #endregion







        #region Event Handlers



        /// <summary>
        /// Both close buttons use this handler. Closing without a selection leaves _restoreInfo
        /// null, so ShowRestoreDialog returns null.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                _innerException = ex;
            }
        }

        /// <summary>
        /// Copies every option back to the settings object and saves it. The decimal values of the
        /// numeric controls are cast to int. Close runs in finally, so the dialog closes even if
        /// saving fails, and the stored exception is then rethrown by ShowOptionsDialog.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            try
            {

                BackupRestoreSettings.Settings.BackupsDirectory = StorePathTextBox.Text;
                BackupRestoreSettings.Settings.StoreAsHiddenFiles = StoreAsHiddenCheckBox.Checked;
                BackupRestoreSettings.Settings.OneFolderBackupFilesCount = (int)BackupsNumberNumericUpDown.Value;
                BackupRestoreSettings.Settings.TotalBackupFilesCount = (int)TotalBackupsNumberNumericUpDown.Value;
                BackupRestoreSettings.Settings.TotalBackupFilesSize = (int)TotalSizeOnDiskNumericUpDown.Value;
                BackupRestoreSettings.Settings.OpenFolderAfterRestore = OpenFolderCheckBox.Checked;
                BackupRestoreSettings.Settings.ShowTrayIconAndNotifications = ShowNotificationsCheckBox.Checked;
                BackupRestoreSettings.Settings.NotificationTimout = (int)NotificationTimoutNumericUpDown.Value;
                BackupRestoreSettings.Save();

            }
            catch (Exception ex)
            {
                _innerException = ex;
            }
 
            finally
            {
                Close();
            }

        }

        /// <summary>
        /// Stores the selected backup as the dialog result. If the confirmation box returns true,
        /// it also marks that a backup should be made before restoring.
        /// </summary>
        private void RestoreButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (RestoreListView.SelectedItems.Count == 0)
                {
                    MessageBox.Show(Language.GetText(this.Name, "selectrestore"), 
                         Language.GetText(this.Name, "restoreproc"), MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    return;
                }
                _restoreInfo = RestoreListView.SelectedItems[0].Tag as FolderBackupInfo;



                if (CustomMessageBox.ShowMessageBox())
                {
                    _restoreInfo.IsBackupBeforeRestoreAction = true;
                }

                Close();
            }        
            catch (Exception ex)
            {
                _innerException = ex;
            }

        }

        /// <summary>
        /// Only an OK result replaces the path text. A cancelled browse leaves the current path in
        /// place.
        /// </summary>
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            try
            {
                using (var dlg = new FolderBrowserDialog())
                {
                    dlg.ShowNewFolderButton = true;
                    dlg.Description = Language.GetText(this.Name, "selectbackup");
                    if (dlg.ShowDialog() != DialogResult.OK)
                        return;
                                        
                    StorePathTextBox.Text = dlg.SelectedPath;

                }
            }
            catch (Exception ex)
            {
                _innerException = ex;
            }
        }

        
 



        
        /// <summary>
        /// Sets _closing so new appends return at once, then waits for one in progress: up to 101
        /// sleeps of 100 ms, about 10 seconds. DoEvents pumps messages so an Invoke queued by the
        /// loading thread can run on this UI thread and finish, which is what clears _appending.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                
                _closing = true;              

                for (int i = 0; i <= 100 && _appending; i++)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }
                
              
            }
            catch (Exception ex)
            {
                _innerException = ex;
            }
        }

        /// <summary>
        /// Same as Restore, but it flags the backup as a copy action, and no confirmation is asked.
        /// </summary>
        private void CopyButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (RestoreListView.SelectedItems.Count == 0)
                {
                    MessageBox.Show(Language.GetText(this.Name, "selectcopy"),
                         Language.GetText(this.Name, "copyproc"), MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    return;
                }
                _restoreInfo = RestoreListView.SelectedItems[0].Tag as FolderBackupInfo;
                _restoreInfo.IsCopyAction = true;
                Close();
            }
            catch (Exception ex)
            {
                _innerException = ex;
            }
        }

        /// <summary>
        /// Failures to start the purchase link are only logged, not stored in _innerException.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(BackupRestore.PurchaseLink);
            }
            catch (Exception ex)
            {
                JaldaRel.Utils.Logs.Log(ex);
            }
        }
    

      
        /// <summary>
        /// Help is an optional delegate. The string is the help topic key passed to it.
        /// </summary>
        private void HelpRestoreButton_Click(object sender, EventArgs e)
        {
            if (BackupRestore.Help != null)
                BackupRestore.Help("RestoreHelp");
        }

        private void HelpOptionsButton_Click(object sender, EventArgs e)
        {
            if (BackupRestore.Help != null)
                BackupRestore.Help("OptionsHelp");
        }

        private void OpenPSTLocationButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (RestoreListView.SelectedItems.Count == 0)
                {
                    MessageBox.Show(Language.GetText(this.Name, "selectpst"),
                        Language.GetText(this.Name,"restoreproc"), MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }
                var backupInfo = RestoreListView.SelectedItems[0].Tag as FolderBackupInfo;
                // The "/select," switch opens Explorer at the PST file's folder with the file
                // highlighted.
                System.Diagnostics.Process.Start("explorer.exe", string.Format("/select, {0}", backupInfo.PSTFileInfo.FullName));
            }
            catch (Exception e1)
            {
                JaldaRel.Utils.Logs.Log(e1);
            }
        }

        public delegate void OnOpenPSTDelegate(string PSTPath);

        public event OnOpenPSTDelegate OnOpenPST;

        /// <summary>
        /// Raises OnOpenPST with the backup's PST path and minimizes this window. It then uses
        /// late-bound COM automation through the "Outlook.Application" ProgID to switch the active
        /// explorer to the folder with the backup's RemoteFolderID.
        /// </summary>
        private void OpenPSTButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (RestoreListView.SelectedItems.Count == 0)
                {
                    MessageBox.Show(Language.GetText(this.Name, "selectpst"),
                        Language.GetText(this.Name, "restoreproc"), MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                var backupInfo = RestoreListView.SelectedItems[0].Tag as FolderBackupInfo;

                if (OnOpenPST != null)
                {
                    OnOpenPST(backupInfo.PSTFileInfo.FullName);
                }

                WindowState = FormWindowState.Minimized;
                // Failure to switch folders is caught and logged on its own, so it does not count
                // as a failure of the open step before it.
                try
                {
                    dynamic app = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                    app.ActiveExplorer.CurrentFolder = app.Session.GetFolderFromID(backupInfo.RemoteFolderID);
                }
                catch (Exception e1)
                {
                    Logs.Log(e1);
                }
            }
            catch (Exception e1)
            {
                JaldaRel.Utils.Logs.Log(e1);

            }

        }

        private void ShowNotificationsCheckBox_CheckedChanged(object sender, EventArgs e)
        {

            // One chained assignment enables or disables the timeout control and both of its
            // labels together with the checkbox.
            NotificationTimoutNumericUpDown.Enabled = label6.Enabled = label7.Enabled = ShowNotificationsCheckBox.Checked;
        }




        #region Private and Protected members
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool _isAreo;
        /// <summary>
        /// Exception captured inside an event handler, rethrown by ShowRestoreDialog or
        /// ShowOptionsDialog after ShowDialog returns.
        /// </summary>
        private Exception _innerException;
        /// <summary>
        /// Dialog result. It is set only by the Restore and Copy buttons and reset at the start of
        /// ShowRestoreDialog.
        /// </summary>
        private FolderBackupInfo _restoreInfo;
        /// <summary>
        /// True while AppendFoldersList is running, and polled by MainForm_FormClosing.
        /// </summary>
        private bool _appending;        
        /// <summary>
        /// Set once closing starts, so AppendFoldersList stops adding rows.
        /// </summary>
        private bool _closing;
        /// <summary>
        /// Starts true and is cleared by DoneLoadingList. It blocks column sorting and tells the
        /// null-folder case to replace the placeholder.
        /// </summary>
        private bool _loadingList = true;
        /// <summary>
        /// One sort direction is shared by all columns and flipped on each header click.
        /// </summary>
        private SortOrder _sortOrder = SortOrder.Ascending;



        /// <summary>
        /// Picks the list group from the backup's date: today, then the day-name group for earlier
        /// days of this week, then last week, then older. With Now on Wednesday, a Monday backup
        /// lands in "Monday", and one from the Tuesday of the week before lands in "LASTWEEK".
        /// </summary>
        private ListViewGroup GetGroup(FolderBackupInfo FolderInfo)
        {
            if (FolderInfo.BackupCreationTime.Date == DateTime.Today.Date)
                return RestoreListView.Groups["TODAY"];
            if (FolderInfo.BackupCreationTime.Date > this.GetStartOfCurrentWeek().Date)
                return RestoreListView.Groups[FolderInfo.BackupCreationTime.DayOfWeek.ToString()];
            if (FolderInfo.BackupCreationTime.Date > this.GetStartOfLastWeek().Date)
                return RestoreListView.Groups["LASTWEEK"];
            
            return RestoreListView.Groups["OLDER"];
        }

        /// <summary>
        /// Sunday of the previous week at midnight. DayOfWeek counts Sunday as 0, so on Wednesday
        /// (3) it goes back 3 + 7 = 10 days. Building a new DateTime from year, month and day drops
        /// the time of day.
        /// </summary>
        private DateTime GetStartOfLastWeek()
        {
            DateTime dt = DateTime.Now;
            int days = ((int)dt.DayOfWeek + 7);

            var last = DateTime.Now.Subtract(TimeSpan.FromDays(days));

            return new DateTime(last.Year, last.Month, last.Day, 0, 0, 0, 0);
        }

        /// <summary>
        /// Sunday of the current week at midnight. On Wednesday it goes back 3 days, and on Sunday
        /// it goes back 0 days.
        /// </summary>
        private DateTime GetStartOfCurrentWeek()
        {
            DateTime dt = DateTime.Now;
            int days = ((int)dt.DayOfWeek);

            var weekStart = DateTime.Now.Subtract(TimeSpan.FromDays(days));

            return new DateTime(weekStart.Year, weekStart.Month, weekStart.Day, 0, 0, 0, 0);
        }





        /// <summary>
        /// The delegate types below let the list methods call themselves again through
        /// Control.Invoke.
        /// </summary>
        private delegate void StartLoadingListDelegate();

        private delegate void DoneLoadingListDelegate();

        private delegate void AppendFolderListDelegate(FolderBackupInfo BackupFolder);

        #region Custom List View Sorting
        /// <summary>
        /// Sorts rows by the clicked column. Column 0 compares the displayed folder text, and the
        /// other columns compare the backups' real values, so "10 MB" sorts after "9 MB".
        /// </summary>
        private class ListViewItemComparer : IComparer
        {
            private int _column;
            private SortOrder _sortOrder = SortOrder.Ascending;
            public ListViewItemComparer()
            {
                _column = 0;
            }
            public ListViewItemComparer(int column, SortOrder Order = SortOrder.Ascending)
            {
                _column = column;
                _sortOrder = Order;
            }
            public int Compare(object x, object y)
            {
                // Descending flips the sign. The folder column compares its text, and the date,
                // size and item count columns compare the backups' own values.
                FolderBackupInfo a = ((ListViewItem)x).Tag as FolderBackupInfo, b = ((ListViewItem)y).Tag as FolderBackupInfo;
                return (_sortOrder == SortOrder.Ascending ? 1 : -1) * (_column == 0 ?
                    String.Compare(((ListViewItem)x).SubItems[_column].Text,
                        ((ListViewItem)y).SubItems[_column].Text) :
                    _column == 1 ? a.BackupCreationTime.CompareTo(b.BackupCreationTime) :
                    _column == 2 ? a.PSTFileInfo.Length.CompareTo(b.PSTFileInfo.Length) : a.ItemsCount.CompareTo(b.ItemsCount));
            }
        }
        #endregion

        

        /// <summary>
        /// Sorting is refused while loading, because the trailing placeholder has no
        /// FolderBackupInfo for the comparer to read. Assigning ListViewItemSorter sorts the list
        /// at once.
        /// </summary>
        private void RestoreListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (_loadingList)
                return;

            // The direction flips on every click, even on a different column. The first click
            // after opening sorts descending because the field starts as Ascending.
            if (_sortOrder == SortOrder.Ascending)
                _sortOrder = SortOrder.Descending;
            else
                _sortOrder = SortOrder.Ascending;


            this.RestoreListView.ListViewItemSorter = new ListViewItemComparer(e.Column, _sortOrder);


        }

       

        private void RestoreListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                this.SuspendLayout();

                // The "nopst" and "searching" rows have no FolderBackupInfo in their Tag, so the
                // actions stay off for them.
                if (RestoreListView.SelectedItems.Count == 0 || RestoreListView.SelectedItems[0].Tag == null)
                {
                    OpenPSTButton.Enabled = false;
                    OpenPSTLocationButton.Enabled = false;
                    RestoreButton.Enabled = false;
                    CopyButton.Enabled = false;
                }
                else
                {
                    OpenPSTButton.Enabled = true;
                    OpenPSTLocationButton.Enabled = true;
                    RestoreButton.Enabled = true;
                    CopyButton.Enabled = true;
                }

            }
            finally
            {
                this.ResumeLayout();
            }
        }
        #endregion

        #region Designer generated code

        private System.Windows.Forms.Panel panel1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private Panel panel2;
        private Label label1;
        private Button BrowseButton;
        private TextBox StorePathTextBox;
        private IContainer components;
        private CheckBox StoreAsHiddenCheckBox;
        private Label label2;
        private NumericUpDown BackupsNumberNumericUpDown;
        private NumericUpDown TotalBackupsNumberNumericUpDown;
        private Label label3;
        private Label label4;
        private Label label5;
        private NumericUpDown TotalSizeOnDiskNumericUpDown;
        private Label label7;
        private Label label6;
        private CheckBox ShowNotificationsCheckBox;
        private CheckBox OpenFolderCheckBox;
        private Panel ButtonsPanel1;
        private Button OKButton;
        private Button CloseButton;
        private Button HelpOptionsButton;
        private NumericUpDown NotificationTimoutNumericUpDown;
        private Panel panel3;          
        private Panel panel4;
        private LinkLabel linkLabel1;
        private Button RestoreButton;
        private Button CloseRestoreButton;
        private Button HelpRestoreButton;
        private Button CopyButton;
        private Label label9;
        private ListView RestoreListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private Button OpenPSTButton;
        private Button OpenPSTLocationButton;
        

        /// <summary>
        /// Builds the controls from resources and sets the defaults that ShowOptionsDialog
        /// overwrites. The per-folder count (default 5), total count (default 50) and total size
        /// (default 20) range from 1 to 1000, and the notification timeout ranges from 0 to 30
        /// (default 30). Both close buttons are wired to CloseButton_Click.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.label9 = new System.Windows.Forms.Label();
            this.RestoreListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.OpenPSTButton = new System.Windows.Forms.Button();
            this.OpenPSTLocationButton = new System.Windows.Forms.Button();
            this.CopyButton = new System.Windows.Forms.Button();
            this.RestoreButton = new System.Windows.Forms.Button();
            this.CloseRestoreButton = new System.Windows.Forms.Button();
            this.HelpRestoreButton = new System.Windows.Forms.Button();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.TotalSizeOnDiskNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.NotificationTimoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.ButtonsPanel1 = new System.Windows.Forms.Panel();
            this.panel4 = new System.Windows.Forms.Panel();
            this.OKButton = new System.Windows.Forms.Button();
            this.CloseButton = new System.Windows.Forms.Button();
            this.HelpOptionsButton = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.ShowNotificationsCheckBox = new System.Windows.Forms.CheckBox();
            this.OpenFolderCheckBox = new System.Windows.Forms.CheckBox();
            this.TotalBackupsNumberNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.BackupsNumberNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.StoreAsHiddenCheckBox = new System.Windows.Forms.CheckBox();
            this.BrowseButton = new System.Windows.Forms.Button();
            this.StorePathTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TotalSizeOnDiskNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NotificationTimoutNumericUpDown)).BeginInit();
            this.ButtonsPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TotalBackupsNumberNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BackupsNumberNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabStop = false;
            // 
            // tabPage1
            // 
            this.tabPage1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tabPage1.Controls.Add(this.label9);
            this.tabPage1.Controls.Add(this.RestoreListView);
            this.tabPage1.Controls.Add(this.panel2);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // RestoreListView
            // 
            this.RestoreListView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.RestoreListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.RestoreListView.FullRowSelect = true;
            resources.ApplyResources(this.RestoreListView, "RestoreListView");
            this.RestoreListView.MultiSelect = false;
            this.RestoreListView.Name = "RestoreListView";
            this.RestoreListView.ShowItemToolTips = true;
            this.RestoreListView.UseCompatibleStateImageBehavior = false;
            this.RestoreListView.View = System.Windows.Forms.View.Details;
            this.RestoreListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.RestoreListView_ColumnClick);
            this.RestoreListView.SelectedIndexChanged += new System.EventHandler(this.RestoreListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.OpenPSTButton);
            this.panel2.Controls.Add(this.OpenPSTLocationButton);
            this.panel2.Controls.Add(this.CopyButton);
            this.panel2.Controls.Add(this.RestoreButton);
            this.panel2.Controls.Add(this.CloseRestoreButton);
            this.panel2.Controls.Add(this.HelpRestoreButton);
            this.panel2.Name = "panel2";
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.SystemColors.ButtonShadow;
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // OpenPSTButton
            // 
            resources.ApplyResources(this.OpenPSTButton, "OpenPSTButton");
            this.OpenPSTButton.Name = "OpenPSTButton";
            this.OpenPSTButton.UseVisualStyleBackColor = true;
            this.OpenPSTButton.Click += new System.EventHandler(this.OpenPSTButton_Click);
            // 
            // OpenPSTLocationButton
            // 
            resources.ApplyResources(this.OpenPSTLocationButton, "OpenPSTLocationButton");
            this.OpenPSTLocationButton.Name = "OpenPSTLocationButton";
            this.OpenPSTLocationButton.UseVisualStyleBackColor = true;
            this.OpenPSTLocationButton.Click += new System.EventHandler(this.OpenPSTLocationButton_Click);
            // 
            // CopyButton
            // 
            resources.ApplyResources(this.CopyButton, "CopyButton");
            this.CopyButton.Name = "CopyButton";
            this.CopyButton.UseVisualStyleBackColor = true;
            this.CopyButton.Click += new System.EventHandler(this.CopyButton_Click);
            // 
            // RestoreButton
            // 
            resources.ApplyResources(this.RestoreButton, "RestoreButton");
            this.RestoreButton.Name = "RestoreButton";
            this.RestoreButton.UseVisualStyleBackColor = true;
            this.RestoreButton.Click += new System.EventHandler(this.RestoreButton_Click);
            // 
            // CloseRestoreButton
            // 
            resources.ApplyResources(this.CloseRestoreButton, "CloseRestoreButton");
            this.CloseRestoreButton.Name = "CloseRestoreButton";
            this.CloseRestoreButton.UseVisualStyleBackColor = true;
            this.CloseRestoreButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // HelpRestoreButton
            // 
            resources.ApplyResources(this.HelpRestoreButton, "HelpRestoreButton");
            this.HelpRestoreButton.Name = "HelpRestoreButton";
            this.HelpRestoreButton.UseVisualStyleBackColor = true;
            this.HelpRestoreButton.Click += new System.EventHandler(this.HelpRestoreButton_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tabPage2.Controls.Add(this.linkLabel1);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.TotalSizeOnDiskNumericUpDown);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.NotificationTimoutNumericUpDown);
            this.tabPage2.Controls.Add(this.ButtonsPanel1);
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.ShowNotificationsCheckBox);
            this.tabPage2.Controls.Add(this.OpenFolderCheckBox);
            this.tabPage2.Controls.Add(this.TotalBackupsNumberNumericUpDown);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.BackupsNumberNumericUpDown);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.StoreAsHiddenCheckBox);
            this.tabPage2.Controls.Add(this.BrowseButton);
            this.tabPage2.Controls.Add(this.StorePathTextBox);
            this.tabPage2.Controls.Add(this.label1);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabel1");
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // TotalSizeOnDiskNumericUpDown
            // 
            resources.ApplyResources(this.TotalSizeOnDiskNumericUpDown, "TotalSizeOnDiskNumericUpDown");
            this.TotalSizeOnDiskNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.TotalSizeOnDiskNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.TotalSizeOnDiskNumericUpDown.Name = "TotalSizeOnDiskNumericUpDown";
            this.TotalSizeOnDiskNumericUpDown.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // NotificationTimoutNumericUpDown
            // 
            resources.ApplyResources(this.NotificationTimoutNumericUpDown, "NotificationTimoutNumericUpDown");
            this.NotificationTimoutNumericUpDown.Maximum = new decimal(new int[] {
            30,
            0,
            0,
            0});
            this.NotificationTimoutNumericUpDown.Name = "NotificationTimoutNumericUpDown";
            this.NotificationTimoutNumericUpDown.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // ButtonsPanel1
            // 
            resources.ApplyResources(this.ButtonsPanel1, "ButtonsPanel1");
            this.ButtonsPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.ButtonsPanel1.Controls.Add(this.panel4);
            this.ButtonsPanel1.Controls.Add(this.OKButton);
            this.ButtonsPanel1.Controls.Add(this.CloseButton);
            this.ButtonsPanel1.Controls.Add(this.HelpOptionsButton);
            this.ButtonsPanel1.Name = "ButtonsPanel1";
            // 
            // panel4
            // 
            this.panel4.BackColor = System.Drawing.SystemColors.ButtonShadow;
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Name = "panel4";
            // 
            // OKButton
            // 
            resources.ApplyResources(this.OKButton, "OKButton");
            this.OKButton.Name = "OKButton";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // CloseButton
            // 
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.Name = "CloseButton";
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // HelpOptionsButton
            // 
            resources.ApplyResources(this.HelpOptionsButton, "HelpOptionsButton");
            this.HelpOptionsButton.Name = "HelpOptionsButton";
            this.HelpOptionsButton.UseVisualStyleBackColor = true;
            this.HelpOptionsButton.Click += new System.EventHandler(this.HelpOptionsButton_Click);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // ShowNotificationsCheckBox
            // 
            resources.ApplyResources(this.ShowNotificationsCheckBox, "ShowNotificationsCheckBox");
            this.ShowNotificationsCheckBox.Checked = true;
            this.ShowNotificationsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ShowNotificationsCheckBox.Name = "ShowNotificationsCheckBox";
            this.ShowNotificationsCheckBox.UseVisualStyleBackColor = true;
            this.ShowNotificationsCheckBox.CheckedChanged += new System.EventHandler(this.ShowNotificationsCheckBox_CheckedChanged);
            // 
            // OpenFolderCheckBox
            // 
            resources.ApplyResources(this.OpenFolderCheckBox, "OpenFolderCheckBox");
            this.OpenFolderCheckBox.Checked = true;
            this.OpenFolderCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.OpenFolderCheckBox.Name = "OpenFolderCheckBox";
            this.OpenFolderCheckBox.UseVisualStyleBackColor = true;
            // 
            // TotalBackupsNumberNumericUpDown
            // 
            resources.ApplyResources(this.TotalBackupsNumberNumericUpDown, "TotalBackupsNumberNumericUpDown");
            this.TotalBackupsNumberNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.TotalBackupsNumberNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.TotalBackupsNumberNumericUpDown.Name = "TotalBackupsNumberNumericUpDown";
            this.TotalBackupsNumberNumericUpDown.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // BackupsNumberNumericUpDown
            // 
            resources.ApplyResources(this.BackupsNumberNumericUpDown, "BackupsNumberNumericUpDown");
            this.BackupsNumberNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.BackupsNumberNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.BackupsNumberNumericUpDown.Name = "BackupsNumberNumericUpDown";
            this.BackupsNumberNumericUpDown.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // StoreAsHiddenCheckBox
            // 
            resources.ApplyResources(this.StoreAsHiddenCheckBox, "StoreAsHiddenCheckBox");
            this.StoreAsHiddenCheckBox.Checked = true;
            this.StoreAsHiddenCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.StoreAsHiddenCheckBox.Name = "StoreAsHiddenCheckBox";
            this.StoreAsHiddenCheckBox.UseVisualStyleBackColor = true;
            // 
            // BrowseButton
            // 
            resources.ApplyResources(this.BrowseButton, "BrowseButton");
            this.BrowseButton.Name = "BrowseButton";
            this.BrowseButton.UseVisualStyleBackColor = true;
            this.BrowseButton.Click += new System.EventHandler(this.BrowseButton_Click);
            // 
            // StorePathTextBox
            // 
            resources.ApplyResources(this.StorePathTextBox, "StorePathTextBox");
            this.StorePathTextBox.Name = "StorePathTextBox";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TotalSizeOnDiskNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NotificationTimoutNumericUpDown)).EndInit();
            this.ButtonsPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TotalBackupsNumberNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BackupsNumberNumericUpDown)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #endregion






    }
}
