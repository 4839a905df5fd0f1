/*
 * Loads the OutlookFoldersBackup section from the executable's configuration and exposes it as one
 * static instance of typed settings. The static constructor may switch to a per-user copy named by
 * RemoteConfigPath, creating that copy from the executable's file when it is absent. It points the
 * log directory at whichever file is finally loaded. Save writes back to that same file, so
 * changes go to the copy when one is in use. Path settings accept a leading %appdata% token, which
 * is expanded on every read, and in restricted mode several values are forced after loading.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;
using JaldaRel.Utils;

namespace JaldaRel.OutlookFoldersBackup
{
    internal class BackupRestoreSettings : ConfigurationSection
    {
        /// <summary>
        /// Filled only by the static constructor, so Settings is ready on first access of the
        /// class.
        /// </summary>
        private static BackupRestoreSettings _settings;

        public static BackupRestoreSettings Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// The configuration the section was read from. It is replaced when the per-user copy is
        /// loaded, and Save writes to it.
        /// </summary>
        private static System.Configuration.Configuration _cfg;

        /// <summary>
        /// Only a leading %appdata%, in any letter case, is replaced, and the rest is appended
        /// unchanged. So %AppData%\JR\logs becomes the roaming application-data folder followed by
        /// \JR\logs, %appdata%logs gets no separator, and C:\x\%appdata% is returned as is.
        /// </summary>
        private static string ResolveAppDataInPath(string path)
        {
            var pattern = @"^%appdata%(.*)";

            return Regex.IsMatch(path, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant) 
                ? String.Format("{0}{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Regex.Match(path, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Groups[1].Value) 
                : path;
        }

        static BackupRestoreSettings()
        {
            _cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Requires a section of this type under that name. Otherwise _settings is null and
            // reading LogsDirectory on the next line throws.
            _settings = _cfg.GetSection("OutlookFoldersBackup") as BackupRestoreSettings;
            JaldaRel.Utils.Logs.Path = _settings.LogsDirectory;
            if (!String.IsNullOrEmpty(BackupRestoreSettings.Settings.RemoteConfigPath))
            {
                var pth = ResolveAppDataInPath(BackupRestoreSettings.Settings.RemoteConfigPath);
                // The copy is seeded from the executable's configuration only when it is missing,
                // so an existing copy and its saved changes are never overwritten. A failed copy
                // is logged, and the executable's settings stay in effect.
                if (!File.Exists(pth))
                {
                    try
                    {
                        File.Copy(_cfg.FilePath, pth);
                    }
                    catch (Exception ex)
                    {
                        Logs.Log(ex);
                    }
                }
                // Checked again because the copy above may have failed. Only an existing file
                // replaces the configuration, section and log path loaded from the executable.
                if (File.Exists(pth))
                {
                    ExeConfigurationFileMap ecfm = new ExeConfigurationFileMap { ExeConfigFilename = pth };
                    _cfg = ConfigurationManager.OpenMappedExeConfiguration(ecfm, ConfigurationUserLevel.None);
                    _settings = _cfg.GetSection("OutlookFoldersBackup") as BackupRestoreSettings;
                    JaldaRel.Utils.Logs.Path = _settings.LogsDirectory;
                }
            }
            // These assignments come after the file has been chosen, so for the current run they
            // take precedence over whatever either file holds.
            if (BackupRestore.Mode == BackupRestore.RunModes.Restricted)
            {
                Settings.Language = "EN";
                Settings.StoreAsHiddenFiles = true;
                Settings.OneFolderBackupFilesCount = 5;
                Settings.TotalBackupFilesCount = 50;
                Settings.TotalBackupFilesSize = 20;
                Settings.OpenFolderAfterRestore = true;
                Settings.ShowTrayIconAndNotifications = true;
                Settings.NotificationTimout = 30;
            }
        }

        /// <summary>
        /// ConfigurationSaveMode.Modified writes only the properties changed since loading, into
        /// whichever file _cfg holds.
        /// </summary>
        public static void Save()
        {
            _cfg.Save(ConfigurationSaveMode.Modified);
        }

        [ConfigurationProperty("Language", IsRequired = false, DefaultValue = "EN")]
        public string Language
        {
            get { return this["Language"].ToString(); }
            set { this["Language"] = value; }
        }

        [ConfigurationProperty("RemoteConfigPath", IsRequired = false)]
        public string RemoteConfigPath
        {
            get { return this["RemoteConfigPath"].ToString(); }
            set { this["RemoteConfigPath"] = value; }
        }

        /// <summary>
        /// The setter stores the value unexpanded and the getter expands %appdata% on each read, so
        /// saving keeps the token.
        /// </summary>
        [ConfigurationProperty("LogsDirectory", IsRequired = false)]
        public string LogsDirectory 
        { 
            get { return ResolveAppDataInPath(this["LogsDirectory"].ToString()); }
            set { this["LogsDirectory"] = value; }
        }

        /// <summary>
        /// Each read expands %appdata% and creates the directory if it is missing. If either step
        /// throws, it logs the exception and returns null, so callers must handle null.
        /// </summary>
        [ConfigurationProperty("BackupsDirectory", IsRequired = false)]
        public string BackupsDirectory
        {
            get 
            {
                try
                {
                    var path = ResolveAppDataInPath(this["BackupsDirectory"].ToString());
                    if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                    return path;
                }
                catch (Exception ex)
                {
                    Logs.Log(ex);
                    return null;
                }
            }
            set { this["BackupsDirectory"] = value; }
        }

        [ConfigurationProperty("StoreAsHiddenFiles", IsRequired = false, DefaultValue = true)]
        public bool StoreAsHiddenFiles
        {
            get { return (bool)this["StoreAsHiddenFiles"]; }
            set { this["StoreAsHiddenFiles"] = value; }
        }

        [ConfigurationProperty("OneFolderBackupFilesCount", IsRequired = false, DefaultValue = 5)]
        public int OneFolderBackupFilesCount
        {
            get { return (int)this["OneFolderBackupFilesCount"]; }
            set { this["OneFolderBackupFilesCount"] = value; }
        }

        [ConfigurationProperty("TotalBackupFilesCount", IsRequired = false, DefaultValue = 50)]
        public int TotalBackupFilesCount
        {
            get { return (int)this["TotalBackupFilesCount"]; }
            set { this["TotalBackupFilesCount"] = value; }
        }

        /// <summary>
        /// The property name drops the unit, but the attribute and its default of 20 are in
        /// gigabytes.
        /// </summary>
        [ConfigurationProperty("TotalBackupFilesSizeInGB", IsRequired = false, DefaultValue = 20)]
        public int TotalBackupFilesSize
        {
            get { return (int)this["TotalBackupFilesSizeInGB"]; }
            set { this["TotalBackupFilesSizeInGB"] = value; }
        }

        [ConfigurationProperty("OpenFolderAfterRestore", IsRequired = false, DefaultValue = true)]
        public bool OpenFolderAfterRestore
        {
            get { return (bool)this["OpenFolderAfterRestore"]; }
            set { this["OpenFolderAfterRestore"] = value; }
        }

        [ConfigurationProperty("ShowTrayIconAndNotifications", IsRequired = false, DefaultValue = true)]
        public bool ShowTrayIconAndNotifications
        {
            get { return (bool)this["ShowTrayIconAndNotifications"]; }
            set { this["ShowTrayIconAndNotifications"] = value; }
        }

        /// <summary>
        /// The attribute name carries the unit: the value is in seconds.
        /// </summary>
        [ConfigurationProperty("NotificationTimoutInSeconds", IsRequired = false, DefaultValue = 30)]
        public int NotificationTimout
        {
            get { return (int)this["NotificationTimoutInSeconds"]; }
            set { this["NotificationTimoutInSeconds"] = value; }
        }

        [ConfigurationProperty("BackupBeforeRestore", IsRequired = false, DefaultValue = true)]
        public bool BackupBeforeRestore 
        {
            get { return (bool)this["BackupBeforeRestore"]; }
            set { this["BackupBeforeRestore"] = value; }
        }

        [ConfigurationProperty("AskToBackupBeforeRestore", IsRequired = false, DefaultValue = true)]
        public bool AskToBackupBeforeRestore
        {
            get { return (bool)this["AskToBackupBeforeRestore"]; }
            set { this["AskToBackupBeforeRestore"] = value; }
        }
    }
}
