namespace BrivoRio.SyncManager.Model
{
    using Microsoft.Synchronization;

    /// <summary>
    /// Wraps a sync direction so it shows as a readable label in UI lists and compares by value.
    /// </summary>
    public class SyncDirectionUI
    {
        public SyncDirectionUI(SyncDirectionOrder order)
        {
            this.Direction = order;
        }

        public SyncDirectionOrder Direction { get; set; }

        public override string ToString()
        {
            // Outlook is the local side and Google the remote one, so an upload goes from Outlook
            // to Google. Both two-way orders show as two-way.
            switch (this.Direction)
            {
                case SyncDirectionOrder.Download:
                    return "Google To Outlook";
                case SyncDirectionOrder.Upload:
                    return "Outlook to Google";
                default:
                    return "Two-way";
            }
        }

        /// <summary>
        /// Equality by direction alone lets a list select the entry matching a stored value.
        /// </summary>
        public override bool Equals(object obj)
        {
            var direction = obj as SyncDirectionUI;
            if (direction == null)
            {
                return false;
            }

            return this.Direction == direction.Direction;
        }

        public override int GetHashCode()
        {
            return this.Direction.GetHashCode();
        }
    }
}
