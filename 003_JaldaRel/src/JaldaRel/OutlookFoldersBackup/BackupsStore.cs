/*
 * Keeps an index of backups in OFB.jr inside a working directory, keyed by backup file name. The
 * constructor reads the index and keeps only entries whose backup file still exists under the
 * configured backups directory. It then deletes the files of entries flagged Deleted. Save adds or
 * replaces one entry and rewrites the whole index from the dictionary, under a lock shared by all
 * instances.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using JaldaRel.Utils;

namespace JaldaRel.OutlookFoldersBackup
{
    public class BackupsStore
    {
        private string _workingFile;
        private static readonly object _lockMe = new object();

        public Dictionary<string, FolderBackupInfo> Backups { get; set; }

        public BackupsStore(string WorkingPath)
        {
            Backups = new Dictionary<string, FolderBackupInfo>();
            // Each record is a 4-byte length from BitConverter followed by that many bytes of
            // UTF-16 XML. For example, a 3000-byte XML record takes 3004 bytes.
            _workingFile = Path.Combine(WorkingPath, "OFB.jr");
            if (File.Exists(_workingFile))
            {
                using (var fs = new FileStream(_workingFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    byte[] data = new byte[4];
                    // Stops when fewer than 4 bytes remain. A short body read is logged and the
                    // loop reads on, which ends it at the end of the file.
                    while (fs.Read(data, 0, data.Length) == data.Length)
                    {
                        try
                        {
                            int length = BitConverter.ToInt32(data, 0);
                            byte[] buf = new byte[length];
                            if (length != fs.Read(buf, 0, length))
                            {
                                Logs.Log("OFB.jr file is corrupted");
                                continue;
                            }
                            string xml = Encoding.Unicode.GetString(buf);
                            FolderBackupInfo fbi = FolderBackupInfo.Deserialize(xml);
                            string PSTPath = Path.Combine(BackupRestoreSettings.Settings.BackupsDirectory, fbi.BackupFileName);
                            // Entries without an existing backup file are dropped, so the next
                            // Save writes the index without them. A later record with the same
                            // file name replaces an earlier one.
                            if (File.Exists(PSTPath))
                            {
                                fbi.PSTFileInfo = new FileInfo(PSTPath);
                                Backups[fbi.BackupFileName] = fbi;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logs.Log(ex);
                        }
                    }
                    // ToList takes a snapshot of the matches so entries can be removed while
                    // iterating. If deleting a file throws, its entry stays flagged and is tried
                    // again on the next load.
                    foreach (var fbi in Backups.Values.Where(f => f.Deleted).ToList())
                    {
                        try 
                        { 
                            fbi.PSTFileInfo.Delete();
                            Backups.Remove(fbi.BackupFileName);
                        }
                        catch { }
                    }
                }
            }
        }

        public void Save(FolderBackupInfo BackupInfo)
        {
            bool locked = false;
            try
            {
                // The lock is static, so instances that share the same working file do not
                // interleave their writes.
                System.Threading.Monitor.Enter(_lockMe, ref locked);
                Backups[BackupInfo.BackupFileName] = BackupInfo;
                // FileMode.Create truncates the file, so every Save writes all entries, including
                // ones flagged Deleted, in the same length-prefixed form the constructor reads.
                using (var fs = new FileStream(_workingFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                    foreach (var fbi in Backups.Values)
                    {
                        byte[] buf = Encoding.Unicode.GetBytes(fbi.Serialize());
                        byte[] len = BitConverter.GetBytes(buf.Length);
                        fs.Write(len, 0, len.Length);
                        fs.Write(buf, 0, buf.Length);
                    }
            }
            finally
            {
                if (locked) System.Threading.Monitor.Exit(_lockMe);
            }
        }
    }
}
