/*
 * Describes one folder backup and converts it to and from UTF-16 XML with XmlSerializer for the
 * backup index. Members marked XmlIgnore exist only at run time and are not stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace JaldaRel.OutlookFoldersBackup
{
    [Serializable]
    public class FolderBackupInfo
    {
        public string FolderPathInPST { get; set; }
        public DateTime BackupCreationTime { get; set; }
        public Int64 ItemsCount { get; set; }
        public string FolderName { get; set; }
        public string RemoteFolderID { get; set; }
        public string LocalFolderID { get; set; }

        /// <summary>
        /// Pairs a local ID with a remote ID; ItemsMapping holds one pair per mapped item.
        /// </summary>
        public struct KeyVal
        {
            public string LocalID { get; set; }
            public string RemoteID { get; set; }
        }

        public List<KeyVal> ItemsMapping { get; set; }

        public string BackupFileName { get; set; }

        public bool Deleted { get; set; }

        /// <summary>
        /// BackupsStore sets this from the backup file on disk after loading; it is not part of the
        /// XML.
        /// </summary>
        [XmlIgnore]
        public FileInfo PSTFileInfo { get; set; }

        [XmlIgnore]
        public Int64 PSTFileSize { get; set; }

        [XmlIgnore]
        public bool IsCopyAction { get; set; }

        [XmlIgnore]
        public bool IsBackupBeforeRestoreAction { get; set; }
        
        /// <summary>
        /// Starts ItemsMapping empty so new instances can add pairs without a null check.
        /// </summary>
        public FolderBackupInfo()
        {
            ItemsMapping = new List<KeyVal>();
        }

        public string Serialize()
        {
            using (var memStream = new MemoryStream())
            {
                // The writer is disposed before ToArray so its buffered output is flushed into the
                // stream.
                using (StreamWriter writer = new StreamWriter(memStream, Encoding.Unicode))
                {
                    XmlSerializer serializer = new XmlSerializer(this.GetType());
                    serializer.Serialize(writer, this);
                }
                return Encoding.Unicode.GetString(memStream.ToArray());
            }
        }

        public static FolderBackupInfo Deserialize(string Xml)
        {
            // Turns the text back into bytes with the same UTF-16 encoding Serialize used, then
            // parses it.
            using (var memStream = new MemoryStream(Encoding.Unicode.GetBytes(Xml)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FolderBackupInfo));
                return (FolderBackupInfo)serializer.Deserialize(memStream);
            }
        }

    }
}
