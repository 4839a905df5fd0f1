/*
 * Reads the BackupManager section of the application configuration. It supplies the required
 * storage directory, with environment variables expanded on each read, the backup mutex wait limit
 * (default ten hours) and the changed-item threshold that triggers a backup (default 20).
 */
using System;
using System.Configuration;

namespace JaldaRel.Sync2.Backup
{
    sealed class BackupManagerSettings : ConfigurationSection
    {
        public BackupManagerSettings()
        {
        }

        [ConfigurationProperty("WorkingPath", IsRequired = true)]
        public string WorkingPath
        {
            get
            {
                return Environment.ExpandEnvironmentVariables((string)base["WorkingPath"]);
            }
        }

        [ConfigurationProperty("TimeoutAfter", DefaultValue = "10:00:00", IsRequired = false)]
        public TimeSpan TimeoutAfter
        {
            get
            {
                return (TimeSpan)base["TimeoutAfter"];
            }
        }

        [ConfigurationProperty("MaxChangedItems", DefaultValue = "20", IsRequired = false)]
        public int MaxChangedItems
        {
            get
            {
                return (int)base["MaxChangedItems"];
            }
        }
    }
}
