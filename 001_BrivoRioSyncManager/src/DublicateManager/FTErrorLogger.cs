namespace BrivoRio.SyncManager.DublicateManager
{
    using System;
    using NLog;

    /// <summary>
    /// Sends the duplicates manager's errors and traces to the application log.
    /// </summary>
    internal static class FTErrorLogger
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void Log(Exception e)
        {
            Logger.Error(e);
        }

        public static void LogInfo(string message)
        {
            Logger.Info(message);
        }
    }
}
