namespace BrivoRio.SyncManager
{
    /// <summary>
    /// Application-wide constants.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public static string ApplicationName
        {
            // Fixed application name shared by the whole program.
            get { return "Sync2"; }
        }
    }
}
