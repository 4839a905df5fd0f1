namespace BrivoRio.SyncManager.DublicateManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Redemption;

    /// <summary>
    /// Entry point to duplicate handling. LogOn sets the session, registry path, log folder and
    /// folder names that Lib4Dups reads statically; the search and the resolution are Lib4Dups'.
    /// </summary>
    public class DuplicatesManager : IDisposable
    {
        private static FTLocalization localization;
        private Lib4Dups lib4Dups;

        public static RDOSession RdoSession { get; private set; }

        internal static FTRegistry Registry { get; private set; }

        public static string RegistryPathDefault { get; private set; }

        public static bool DebugMode { get; private set; }

        /// <summary>
        /// Folder of the merge log, ending with a separator.
        /// </summary>
        public static string PersonalDir { get; private set; }

        /// <summary>
        /// Folder through which a whole-folder backup is copied when a backup of that name exists.
        /// </summary>
        public static RDOFolder UpdFolder { get; private set; }

        /// <summary>
        /// An empty personalDir puts the merge log under the user's local application data, in a
        /// folder named after the application. Settings live under HKCU\Software\&lt;appName&gt;.
        /// </summary>
        public void LogOn(RDOSession session, string appName, string personalDir, RDOFolder updFolder, bool debugMode, FTLocalization ftLocalization)
        {
            if (string.IsNullOrEmpty(personalDir))
            {
                personalDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
            }
            Directory.CreateDirectory(personalDir);

            RdoSession = session;
            Registry = new FTRegistry();
            Registry.Init(FTRegistry.RegistryLocation.CurrentUser);
            RegistryPathDefault = @"Software\" + appName;
            DebugMode = debugMode;
            PersonalDir = personalDir.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            UpdFolder = updFolder;
            localization = ftLocalization;
            lib4Dups = new Lib4Dups();
        }

        /// <summary>
        /// Answers the folder names of the localization given to LogOn; other keys come back as
        /// they are.
        /// </summary>
        public static string GetLocalizedText(string section, string key)
        {
            switch (key)
            {
                case "DuplicateIssues":
                    return localization.DuplicateIssuesName;
                case "BackupsFolder":
                    return localization.BackupFolderName;
                case "ConflictsFolder":
                    return localization.ConflictsFolderName;
                default:
                    return key;
            }
        }

        public short FindDuplicates(RDOMail receivedItem, out RDOMail[] foundItems, string folderID, string storeID, EUsrSelection userSelection, string sID)
        {
            return lib4Dups.FindDuplicates(receivedItem, out foundItems, folderID, storeID, userSelection, sID);
        }

        public short ProceedDuplicates(RDOMail receivedItem, ICollection<RDOMail> duplicates, EUsrSelection userSelection, string sIdentificator)
        {
            return lib4Dups.ProceedDuplicates(receivedItem, duplicates, userSelection, sIdentificator);
        }

        public void Dispose()
        {
            lib4Dups = null;
        }
    }
}
