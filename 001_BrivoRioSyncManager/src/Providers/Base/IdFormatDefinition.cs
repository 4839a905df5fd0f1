/*
 * Supplies one shared set of ID formats for the sync framework, fixing both item IDs and replica
 * IDs at 16 bytes.
 */
namespace BrivoRio.SyncManager.Providers.Base
{
    using Microsoft.Synchronization;

    public static class IdFormatDefinition
    {
        /// <summary>
        /// The nested initializers set properties on the ItemIdFormat and ReplicaIdFormat objects
        /// the group already holds instead of assigning new ones; because IsVariableLength is
        /// false, every item and replica ID handled under this group must be exactly 16 bytes long.
        /// </summary>
        private static readonly SyncIdFormatGroup FormatsGroup = new SyncIdFormatGroup
                                                                     {
                                                                         ItemIdFormat =
                                                                             {
                                                                                 IsVariableLength =
                                                                                     false,
                                                                                 Length
                                                                                     =
                                                                                     16
                                                                             },
                                                                         ReplicaIdFormat
                                                                             =
                                                                             {
                                                                                 IsVariableLength
                                                                                     =
                                                                                     false,
                                                                                 Length
                                                                                     =
                                                                                     16
                                                                             }
                                                                     };

        /// <summary>
        /// Returns the same instance on every call, so a change one caller makes to these formats
        /// is seen by every later reader.
        /// </summary>
        public static SyncIdFormatGroup IdFormats
        {
            get { return FormatsGroup; }
        }
    }
}
